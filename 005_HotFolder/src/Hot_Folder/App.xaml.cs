using HotFolderPrints.Commons;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using NLog;
using HotFolderPrint.Commons;

namespace Hot_Folder
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private bool bErrorExit;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The working directory is set to the executable's folder before anything else runs.
        /// Relative paths such as "Res\\ixvono_imaging.xml" and the "Res" folder used by the
        /// converters then resolve against the install folder, not the folder the app was launched
        /// from.
        /// </summary>
        public App()
        {
            //Set the working directory of the application
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
            log.Info("TorteNia Started");
            KillOldProcesses();
        }

        /// <summary>
        /// Kills every other process with this process's name and keeps only the current one. Any
        /// exception is logged and startup continues, so a copy that could not be killed may keep
        /// running.
        /// </summary>
        private static void KillOldProcesses()
        {
            try
            {
                //get a handle to this process
                Process thisProc = Process.GetCurrentProcess();
                //get a list of all processes that might be other versions of TorteNia
                Process[] processes = Process.GetProcessesByName(thisProc.ProcessName);
                for (int i = 0; i < processes.Length; i++)
                {
                    //if this is your process don't kill it
                    if (processes[i].Id == thisProc.Id)
                        log.Debug("This is the same process... Do not kill");
                    //else it is probably a different version... kill it  
                    else
                        processes[i].Kill();
                }
            }
            catch(Exception e)
            {
                log.Fatal("KillOldProcesses: " + e);
            }
        }

        delegate void UpdateScreenDel();
    }
}
