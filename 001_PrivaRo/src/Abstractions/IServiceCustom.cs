namespace PrivaRo.Abstractions
{
    /// <summary>
    /// Platform service handed to the sleep timer page by the platform initializer.
    /// </summary>
    public interface IServiceCustom
    {
    }
}
