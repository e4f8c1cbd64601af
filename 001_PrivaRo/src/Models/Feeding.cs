/*
 * Empty Event subclass that serves as the base of Nursing and Solid.
 */
namespace PrivaRo.Models
{
    public class Feeding : Event
    {
    }
}
