/*
 * One flag tells a missing password (IsRequired) apart from a wrong one (IsWrong, its opposite).
 */
using System;

namespace LorsaLio.LocalMoney.Features.Data;

public class AccountsFilePasswordException : Exception
{
    public AccountsFilePasswordException(bool isRequired)
        : base(isRequired ? "Password required." : "Wrong password.")
    {
        IsRequired = isRequired;
    }

    public bool IsRequired { get; }
    public bool IsWrong => !IsRequired;
}
