namespace PrivaRo.Models
{
    /// <summary>
    /// Listed in the profile picker in declaration order; a value is its picker index.
    /// </summary>
    public enum Gender
    {
        Boy,
        Girl,
        NotSpecified
    }
}
