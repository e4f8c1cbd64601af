namespace PrivaRo.Models
{
    /// <summary>
    /// One point of a chart: the period's key and its value.
    /// </summary>
    public class ChartDataModel
    {
        public ChartDataModel(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public double Value { get; set; }
    }
}
