/*
 * Holds a sequence of SleepTime records in a single settable Sleeps property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
    public class SleepDTO
    {
		public IEnumerable<SleepTime> Sleeps
		{
			get;
			set;
		}
	}
}
