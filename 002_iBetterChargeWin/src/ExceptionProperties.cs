namespace iBetterChargeWin
{
    /// <summary>
    /// A failure as Logger writes it: what was being done, the exception's message and its details.
    /// </summary>
    public sealed class ExceptionProperties
    {
        public ExceptionProperties(string title, string message, string details)
        {
            this.Title = title;
            this.Message = message;
            this.Details = details;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string Details { get; private set; }

        public override string ToString()
        {
            return this.Title + ": " + this.Message + System.Environment.NewLine + this.Details;
        }
    }
}
