using System.Windows.Controls;

namespace Common.UI.Controls
{
    /// <summary>
    /// A flat button. It is a plain content control, not a ButtonBase, so MouseLeftButtonDown
    /// reaches the handlers set on it instead of being taken for a Click.
    /// </summary>
    public class MetroButton : ContentControl
    {
    }
}
