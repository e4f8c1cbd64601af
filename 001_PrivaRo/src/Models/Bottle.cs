/*
 * A bottle feeding: an amount plus the Breast and Formula flags, each written to JSON under its
 * own property name.
 */
using Newtonsoft.Json;

namespace PrivaRo.Models
{
    public class Bottle : Feeding
    {
        [JsonProperty(PropertyName = "BottleAmount")]
        public double BottleAmount { get; set; }

        [JsonProperty(PropertyName = "Breast")]
        public bool Breast { get; set; }

        [JsonProperty(PropertyName = "Formula")]
        public bool Formula { get; set; }
    }
}
