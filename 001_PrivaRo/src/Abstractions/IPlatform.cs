namespace PrivaRo.Abstractions
{
    /// <summary>
    /// Platform services a page may look up through DependencyService.
    /// </summary>
    public interface IPlatform
    {
    }
}
