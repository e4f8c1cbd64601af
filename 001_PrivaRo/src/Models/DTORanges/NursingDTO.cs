/*
 * Holds a sequence of Nursing records in a single settable Nursings property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
    public class NursingDTO
    {
        public IEnumerable<Nursing> Nursings
        {
            get;
            set;
        }
    }
}
