/*
 * Plain person record. Money values are decimals, FrqInstSalaryCount is a double, and IsAuto is
 * the only non-nullable field, defaulting to false.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Person
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    /// <summary>
    /// BirthdayDate and the two age values are nullable, so any of them may be absent.
    /// </summary>
    public DateTime? BirthdayDate { get; set; }
    public int? AgeRetirement { get; set; }
    public int? AgeLifeExpectancy { get; set; }
    public decimal? SalaryAmount { get; set; }
    public int? PersonType { get; set; }
    public decimal? AdditionalAmount { get; set; }
    public decimal? EmployerLimitAmount { get; set; }
    public int? FrqSalary { get; set; }
    public double? FrqInstSalaryCount { get; set; }
    public bool IsAuto { get; set; }
}
