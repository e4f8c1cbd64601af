namespace PrivaRo.Models
{
    /// <summary>
    /// Period a chart groups its values by.
    /// </summary>
    public enum KeyFrequencyType
    {
        Daily,
        Weekly,
        Monthly
    }
}
