using System;
using System.IO;

using Microsoft.Win32;

namespace HotFolderPrint.Commons
{
    /// <summary>
    /// This class uses the singleton paradigm.
    /// </summary>
    public class CommonsDirectory
    {
        /// <summary>
        /// The volatile field together with the second null check means other threads only ever see
        /// a fully constructed instance.
        /// </summary>
        private static volatile CommonsDirectory instance;
        private static object syncRoot = new Object();
        private object lockObj = new object();
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Accesses the singleton instance for this class
        /// </summary>
        public static CommonsDirectory Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) 
                            instance = new CommonsDirectory();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The first access to Instance reads the registry, so Directory is filled in before any
        /// caller sees it.
        /// </summary>
        private CommonsDirectory()
        {
            Load();
        }

        #region Properties

        /// <summary>
        /// Gets the directory where the commons directory is placed, this could be a lan path
        /// </summary>
        public DirectoryInfo Directory
        {
            get;
            set;
        }

        #endregion // Properties

        /// <summary>
        /// Looks in the registry for directory information
        /// </summary>
        public void Load()
        {
            // Reads "Commons Directory" under the HKLM key, opened read-only. A missing value is
            // thrown and then logged by the catch, so Load never throws and Directory keeps its
            // earlier value.
            lock (lockObj)
            {
                const string regKey = @"SOFTWARE\LanvaBex";
                try
                {
                    ////open registry key
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(regKey);
                    if (rk != null)
                    {
                        object dir = rk.GetValue("Commons Directory");
                        rk.Close();
                        if (dir == null) throw new Exception("Unable to find key value");
                        Directory = new DirectoryInfo(dir.ToString());
                    }

                    if (this.Directory == null)
                    {
                        log.Error("The commons directory location was not found in the registry");
                    }

                    if (!this.Directory.Exists)
                    {
                        log.Error("The path to the commons directory was not found on this system.");
                    }
                }
                catch (Exception ex)
                {
                    log.Error(String.Concat("Unable to read registry key ", regKey, ":", ex));
                }
            }
        }
    }
}
