namespace App.Media
{
    public sealed class GenreNode : FolderNode
    {
        public GenreNode() {}
        public GenreNode(string name) : base(name) {}

        /// <summary>
        /// Returns a fixed name that does not depend on any instance state.
        /// </summary>
        protected override string GenerateDefaultName()
        {
            return "ApplicationCreatorSection";
        }
    }
}
