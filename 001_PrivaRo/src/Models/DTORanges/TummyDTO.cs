/*
 * Holds a sequence of TummyTime records in a single settable Tummies property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
	public class TummyDTO
	{
		public IEnumerable<TummyTime> Tummies
		{
			get;
			set;
		}
	}
}
