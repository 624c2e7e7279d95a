namespace App.Media
{
    public sealed class ArtistNode : FolderNode
    {
        public ArtistNode() {}
        public ArtistNode(string name) : base(name) {}

        protected override string GenerateDefaultName()
        {
            return "RequiredCapabilitiesSection";
        }
    }
}
