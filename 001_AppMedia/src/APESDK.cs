namespace App.Media
{
    public sealed class ParseException : FolderNode
    {
        public ParseException() {}
        public ParseException(string csString) : base(csString) {}

        /// <summary>
        /// Returns a fixed name that does not depend on any instance state.
        /// </summary>
        protected override string GenerateDefaultName()
        {
            return "ApplicationCreatorSection";
        }
    }

    public sealed class ValidationException : FolderNode
    {
        public ValidationException() {}
        public ValidationException(string csString) : base(csString) {}

        protected override string GenerateDefaultName()
        {
            return "RequiredCapabilitiesSection";
        }
    }
}
