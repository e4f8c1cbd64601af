/*
 * Feeding entry with four food-category flags (Fruit, Veggie, Meat and Other) and a double
 * SolidAmount, each stored in a private backing field and serialized under its own name.
 */
using Newtonsoft.Json;
using PrivaRo.Abstractions;

namespace PrivaRo.Models
{
    public class Solid : Feeding
    {
        /// <summary>
        /// The flags are independent, so any combination, including none, may be set, and nothing
        /// ties them to SolidAmount.
        /// </summary>
        private bool fruit;
        [JsonProperty(PropertyName = "Fruit")]
        public bool Fruit
        {
            get
            {
                return fruit;
            }
            set
            {
                fruit = value;
            }
        }

        private bool veggie;
        [JsonProperty(PropertyName = "Veggie")]
        public bool Veggie
        {
            get
            {
                return veggie;
            }
            set
            {
                veggie = value;
            }
        }

        private bool meat;
        [JsonProperty(PropertyName = "Meat")]
        public bool Meat
        {
            get
            {
                return meat;
            }
            set
            {
                meat = value;
            }
        }

        private bool other;
        [JsonProperty(PropertyName = "Other")]
        public bool Other
        {
            get
            {
                return other;
            }
            set
            {
                other = value;
            }
        }

        /// <summary>
        /// As a double it keeps fractional amounts; the setter accepts any value, including zero,
        /// negatives or NaN, and no unit is fixed here.
        /// </summary>
        private double solidamount;
        [JsonProperty(PropertyName = "SolidAmount")]
        public double SolidAmount
        {
            get
            {
                return solidamount;
            }
            set
            {
                solidamount = value;
            }
        }
    }
}
