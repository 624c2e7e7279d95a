/*
 * Sealed folder node that overrides default-name generation to return a string-table entry.
 */
namespace App.Media
{
	public sealed class LabeledItem : FolderNode
	{
		public LabeledItem()
		{
		}

		public LabeledItem(string name) : base(name)
		{

		}

		protected override string GenerateDefaultName()
		{
			return StringTable.GetString(25817);
		}
	}
}
