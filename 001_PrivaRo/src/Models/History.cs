using System;

namespace PrivaRo.Models
{
    /// <summary>
    /// One record of a baby's history as the backend lists it, whatever its kind.
    /// </summary>
    public class History
    {
        public string Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool Right { get; set; }

        public bool Formula { get; set; }

        public double Amount { get; set; }

        public bool Fruit { get; set; }

        public bool Veggie { get; set; }

        public bool Meat { get; set; }

        public bool Pee { get; set; }

        public bool Poop { get; set; }

        /// <summary>
        /// Relationship name of the user who inserted the record.
        /// </summary>
        public string RealtionshipType { get; set; }
    }
}
