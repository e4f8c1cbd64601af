/*
 * Holds a sequence of BathTime records in a single settable Baths property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
	public class BathDTO
	{
		public IEnumerable<BathTime> Baths
		{
			get;
			set;
		}
	}
}
