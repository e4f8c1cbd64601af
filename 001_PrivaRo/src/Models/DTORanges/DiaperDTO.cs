/*
 * Holds a sequence of Diaper records in a single settable Diapers property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
    public class DiaperDTO
    {
        public IEnumerable<Diaper> Diapers
        {
            get;
            set;
        }
    }
}
