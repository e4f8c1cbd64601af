/*
 * Extends Event with two independent flags, Pee and Poop, serialized under those same JSON names.
 */
using Newtonsoft.Json;

namespace PrivaRo.Models
{
    public class Diaper : Event
    {
        [JsonProperty(PropertyName = "Pee")]
        public bool Pee { get; set; }

        [JsonProperty(PropertyName = "Poop")]
        public bool Poop { get; set; }
    }
}
