/*
 * Event subclass with no members of its own; TummyDTO collects these.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class TummyTime : Event
    {
    }
}
