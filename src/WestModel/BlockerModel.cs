/*
 * Town object model that adds only a public integer index.
 */
using Drill;

namespace WestModel
{
	public class BlockerModel : TownObjectModel
	{
		public int index;
	}
}
