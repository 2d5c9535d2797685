/*
 * Reads ./Res/Input.xml into a singleton dictionary of hot-folder settings keyed by print size,
 * and loads the allowed file extensions from the same file. Construction does nothing, so
 * Initialize must run before the dictionary or FileTypes is used. Each Input element is parsed on
 * its own. Only enabled entries for which MediaType.GetPrintSize does not return -1 are kept, and
 * their folders are created on disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using TorteNia.Classes.Printers.Definitions;
using NLog;

namespace HotFolderPrint.Classes.InputManagement {
    public class InputManager : Dictionary<PSize, InputItem> {
        #region Singleton

        private static object syncRoot = new object();

        private static volatile InputManager instance;

        public static InputManager Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null)
                            instance = new InputManager();
                    }
                }
                return instance;
            }
        }

        #endregion Singleton

        private readonly IFormatProvider DefaultNumFormat = new CultureInfo("en-US").NumberFormat;

        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Relative to the working directory, not to the executable's location.
        /// </summary>
        private FileInfo CONTROL_FILE = new FileInfo("./Res/Input.xml");

        public AllowedFileTypes FileTypes;


        private InputManager() {
        }

        public Boolean Initialize() {
            log.Info("InputManager Initializing");
            if (!CONTROL_FILE.Exists) {
                // Returns before FileTypes is assigned, so on a first call FileTypes stays null
                // when the file is missing.
                return false;
            }
            XElement root = XElement.Load(CONTROL_FILE.FullName);

            if (root != null) {
                foreach (XElement item in root.Elements("Input")) {
                    try {
                        InputItem iitem = new InputItem();
                        // print_size holds the enum's numeric value; a value outside -32768..32767
                        // throws and the entry is skipped.
                        iitem.PrintSize = (PSize)Convert.ToInt16(item.Element("print_size").Value);
                        // A missing Enabled element counts as disabled.
                        iitem.Enabled = item.Element("Enabled") != null && Convert.ToBoolean(item.Element("Enabled").Value);
                        iitem.HotFolder = new System.IO.DirectoryInfo(item.Element("Path").Value);
                        // Built by plain concatenation, so Path needs a trailing separator:
                        // "C:\hot\" gives "C:\hot\borders/border-h.png".
                        iitem.BorderH = new System.IO.FileInfo(iitem.HotFolder.FullName + "borders/border-h.png");
                        iitem.BorderV = new System.IO.FileInfo(iitem.HotFolder.FullName + "borders/border-v.png");
                        // The en-US number format makes "8.5" parse as 8.5 whatever the machine's
                        // culture.
                        double width = Convert.ToDouble(item.Element("mat").Element("width").Value, DefaultNumFormat);
                        double height = Convert.ToDouble(item.Element("mat").Element("height").Value, DefaultNumFormat);
                        iitem.Mat = new SizeF((float)width, (float)height);
                        if (item.Element("MatteFinish") != null) {
                            iitem.MatteFinish = Convert.ToBoolean(item.Element("MatteFinish").Value);
                        } else {
                            iitem.MatteFinish = false;
                        }
                        if (iitem.Enabled && TorteNia.Classes.Printers.Helpers.MediaType.GetPrintSize((int)iitem.PrintSize, TorteNia.Classes.Printers.PrinterSpool.Instance) != -1) {
                            // We create Dirs any way to support older 
                            if (!iitem.HotFolder.Exists) {
                                iitem.HotFolder.Create();
                            }
                            // A second Input with the same print size makes Add throw, and the
                            // catch drops it so the first entry stays. For the same reason,
                            // calling Initialize again adds nothing that is already present.
                            Add(iitem.PrintSize, iitem);
                        }
                    } catch {
                        // if anything goes wrong we just continue on.  This should
                        // never happen unless there is bad data in the config file.
                    }
                }
            }
            FileTypes = new AllowedFileTypes(CONTROL_FILE.FullName);
            log.Info("InputManager Initialized");

            // True only when at least one input was kept.
            return Count > 0;
        }
        
        
    }
}
