using System;
using System.Windows;

namespace Common
{
    public static class UiApp
    {
        /// <summary>
        /// True when a WPF application runs in this process; with interactiveOnly, only when it
        /// also runs in a user's session and not as a service.
        /// </summary>
        public static bool IsDesktopApp(bool interactiveOnly)
        {
            return Application.Current != null && (!interactiveOnly || Environment.UserInteractive);
        }
    }
}
