using System.Windows;

namespace Common
{
    internal static class WindowDragTaskActivity
    {
        /// <summary>
        /// Drags the window while the left mouse button is held, as a title bar would.
        /// </summary>
        public static void WmNcLButtonDownMessage(Window window)
        {
            window.DragMove();
        }
    }
}
