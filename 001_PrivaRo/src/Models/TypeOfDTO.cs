namespace PrivaRo.Models
{
    /// <summary>
    /// What a chart item counts.
    /// </summary>
    public enum TypeOfDTO
    {
        Bath,
        Pee,
        Poop,
        Fruit,
        Veggie,
        Meat,
        Other
    }
}
