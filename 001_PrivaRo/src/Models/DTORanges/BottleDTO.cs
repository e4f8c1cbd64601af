/*
 * Holds a sequence of Bottle records in a single settable Bottles property.
 */
using System.Collections.Generic;

namespace PrivaRo.Models.DTORanges
{
	public class BottleDTO
	{
		public IEnumerable<Bottle> Bottles
		{
			get;
			set;
		}
	}
}
