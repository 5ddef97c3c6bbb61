namespace LorsaLio.LocalMoney.ViewModels
{
    /// <summary>
    /// View model for an amount input field.
    /// </summary>
    public class AmountFieldViewModel
    {
        public string? Name { get; set; }

        /// <summary>Id of the &lt;input&gt; element.</summary>
        public string? InputId { get; set; }
        /// <summary>
        /// Held as text, so input that does not parse as an amount can still be shown back
        /// unchanged.
        /// </summary>
        public string? Value { get; set; }

        /// <summary>Marks the value as invalid.</summary>
        public bool Invalid { get; set; }
    }
}
