/*
 * Process-wide list of provider instances, created once on first access to Instance. Its
 * constructor makes sure the downloads folder exists and empties it. It then loads every DLL in
 * the WebProviders folder beside the program and adds an instance of each webProvider subclass it
 * finds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace WebProviders
{
    public class webProviders : List<webProvider>
    {
        #region Declarations
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static volatile webProviders instance;
        private static object syncRoot = new Object();
        #endregion
        public static webProviders Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from building two lists. volatile makes the finished instance visible to
                        // other threads.
                        if (instance == null)
                            instance = new webProviders();
                    }
                }

                return instance;
            }
        }

        // The program's own folder; under Mono the process's main module is the runtime itself.
        private string loadDirectory = AppDomain.CurrentDomain.BaseDirectory;

        private webProviders()
        {
            if (!Helpers.Downloads.Exists)
            {
                Helpers.Downloads.Create();
            }
            Helpers.Downloads.Refresh();
            // Files that cannot be deleted are skipped silently.
            foreach (FileInfo f in Helpers.Downloads.GetFiles())
            {
                try
                {
                    f.Delete();
                }
                catch
                {
                }
            }

            // The field initializer sets loadDirectory before this body runs. If the folder is
            // missing, Directory.GetFiles throws and the exception escapes Instance.
            LoadProviders(loadDirectory + "/WebProviders/");
        }

        private void LoadProviders(string loadDirectory)
        {
            foreach (string f in Directory.GetFiles(loadDirectory, "*.dll", SearchOption.TopDirectoryOnly))
            {
                Assembly asm = Assembly.LoadFile(f);

                foreach (Type type in asm.GetTypes())
                {
                    if (typeof(webProvider).IsAssignableFrom(type))
                    {
                        // Types are skipped by name only. Every other match must be concrete and
                        // have a parameterless constructor for Activator.CreateInstance.
                        if (type.Name == "webProvider")
                            continue;

                        webProvider w = (webProvider)Activator.CreateInstance(type);
                        log.Info("Loading Webprovider: " + w.ProviderType.ToString());
                        this.Add(w);
                    }
                }
            }
        }
    }
}
