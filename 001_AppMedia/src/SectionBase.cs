/*
 * Abstract Box subclass that Volume and FragmentSet derive from. It adds no members.
 */
namespace App.Media
{
	internal abstract class SectionBase : Box
	{
		protected SectionBase()
		{
		}
	}
}
