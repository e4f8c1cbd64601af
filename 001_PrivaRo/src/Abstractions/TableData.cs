namespace PrivaRo.Abstractions
{
    /// <summary>
    /// Base of every row the app keeps locally or exchanges with the backend; the id is the
    /// backend's (a string), and is null until a row is saved.
    /// </summary>
    public abstract class TableData
    {
        public string Id { get; set; }
    }
}
