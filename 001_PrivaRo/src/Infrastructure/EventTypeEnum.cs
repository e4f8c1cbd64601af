namespace PrivaRo.Infrastructure
{
    /// <summary>
    /// Kinds of event; the names are what the backend's paths carry and the numbers what it
    /// stores.
    /// </summary>
    public enum EventTypeEnum
    {
        sleeptime = 1,
        tummytime = 2,
        solid = 3,
        nursing = 4,
        bottle = 5,
        diaper = 6,
        bath = 7
    }
}
