/*
 * FileNode subtype that climbs Parent links, starting at itself, to the nearest TracksSection,
 * returning null if none.
 */
namespace App.Media {
	public abstract class FolderNode : FileNode {
		public FolderNode() { }

		public FolderNode(string name)
			: base(name) { }

		internal virtual TracksSection FindSection() {
			TracksSection section;
			FileNode node = this;
			while ((section = node as TracksSection) == null && node != null) {
				node = node.Parent;
			}
			return section;
		}
	}
}
