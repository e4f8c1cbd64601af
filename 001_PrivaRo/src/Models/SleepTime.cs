/*
 * Event subclass with no members of its own; SleepDTO collects these.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class SleepTime : Event
    {
    }
}
