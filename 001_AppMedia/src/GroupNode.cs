namespace App.Media {
    public sealed class GroupNode : LibraryNode {
        public GroupNode() {
        }
        public GroupNode(string name) : base(name) {
        }
        protected override string CreateDefaultName() {
            return "(No album)";
        }
    }
}
