using System;
using System.Windows;

namespace Common.UI.Controls
{
    /// <summary>
    /// A window that remembers it was closed, since a closed WPF window cannot be shown again.
    /// </summary>
    public class AdvancedWindow : Window
    {
        public bool IsClosed { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            this.IsClosed = true;
            base.OnClosed(e);
        }
    }
}
