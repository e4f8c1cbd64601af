/*
 * Feeding entry with separate Left and Right flags, so both, one or neither may be set.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class Nursing : Feeding
    {
        [JsonProperty(PropertyName = "Left")]
        public bool Left { get; set; }

        [JsonProperty(PropertyName = "Right")]
        public bool Right { get; set; }
    }
}
