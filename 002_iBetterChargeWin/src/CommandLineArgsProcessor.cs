/*
 * Creates and initializes the main window and registers it as the application's main window. It
 * then shows the window modally, so the call returns only after the window closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using iBetterChargeWin;

namespace iBetterChargeWin
{
    public sealed class CommandLineArgsProcessor
    {
        public CommandLineArgsProcessor()
        {
            
        }


        public static void ProcessArgs(params string[] args)
        {
            List<string> list = new List<string>(args);

            MainWindow mainWindow = new MainWindow();
            App.Current.MainWindow = mainWindow;

            mainWindow.Initialize();

           bool q = mainWindow.ShowDialog().Value;
        }
    }
}
