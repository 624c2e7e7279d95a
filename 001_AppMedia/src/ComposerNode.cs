namespace App.Media {
    public sealed class ComposerNode : FolderNode {
        public ComposerNode() {
        }

        public ComposerNode( string name ) :
            base( name ) {
        }

        protected override string GenerateDefaultName() {
            return "dict";
        }
    }
}
