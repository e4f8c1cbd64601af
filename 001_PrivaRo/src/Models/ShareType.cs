namespace PrivaRo.Models
{
    /// <summary>
    /// Which page opened the share page.
    /// </summary>
    public enum ShareType
    {
        LineGraph,
        StackedGraph,
        MilkGraph,
        Milestone
    }
}
