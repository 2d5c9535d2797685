/*
 * Builds the application object, first pointing the working directory at the executable's folder;
 * its exit and activation handlers are empty.
 */
using System;
using System.Windows;
using System.IO;
using System.Diagnostics;
using IXVONO.Black.Configs;
using System.Windows.Threading;

namespace IXVONO
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs before any window loads, so later relative paths resolve beside the executable
        /// whatever directory it was launched from.
        /// </summary>
        public App()
        {
            //set the current execution directory
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
        }

        void App_Activated(object sender, EventArgs e)
        {
         }

        void App_Deactivated(object sender, EventArgs e)
        {
        }
    }
}
