/*
 * A bath adds no fields of its own; it keeps only what Event defines.
 */
namespace PrivaRo.Models
{
    public class BathTime : Event
    {
    }
}
