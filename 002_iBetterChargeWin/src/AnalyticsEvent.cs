namespace iBetterChargeWin
{
    /// <summary>
    /// One analytics event, queued by AnalyticsTracker until it is flushed.
    /// </summary>
    public sealed class AnalyticsEvent
    {
        public AnalyticsEvent(string category, string action, string label, string description, string data, uint value)
        {
            this.Category = category;
            this.Action = action;
            this.Label = label;
            this.Description = description;
            this.Data = data;
            this.Value = value;
        }

        public string Category { get; private set; }

        public string Action { get; private set; }

        public string Label { get; private set; }

        public string Description { get; private set; }

        public string Data { get; private set; }

        public uint Value { get; private set; }

        public override string ToString()
        {
            return string.Join("|", this.Category, this.Action, this.Label, this.Description, this.Data, this.Value);
        }
    }
}
