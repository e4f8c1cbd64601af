/*
 * Holds a sequence of Solid records in a single settable Solids property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
	public class SolidDTO
	{
		public IEnumerable<Solid> Solids
		{
			get;
			set;
		}
	}
}
