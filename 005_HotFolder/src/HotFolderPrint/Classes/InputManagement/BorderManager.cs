/*
 * Loads border overlays from the subfolders of ./Borders, relative to the working directory, and
 * serves them keyed by print size. Each subfolder's borders.xml names a size on its root element
 * and lists border entries. The first enabled entry supplies a horizontal and a vertical Border,
 * each with an image file, dimensions, a transparent window rectangle and a rotation. FindBorder
 * maps an input's print size to that key and picks the orientation from the rotation. The
 * singleton loads on first access, and Reload clears everything and reads it again.
 */
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;
using NLog;
using TorteNia.Classes.Printers.Definitions;

namespace HotFolderPrint.Classes.InputManagement {
    internal class BorderManager : Dictionary<String, BorderParent> {
        #region Singleton
        private static volatile BorderManager instance;
        private static object syncRoot = new object();
        private static bool isLoaded = false;

        /// <summary>
        /// First access constructs the manager, which runs Load before the instance is assigned, so
        /// callers get a manager that has already read the disk.
        /// </summary>
        public static BorderManager Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (!isLoaded) {
                            instance = new BorderManager();
                            isLoaded = true;
                        }
                    }
                }

                return instance;
            }
        }
        #endregion Singleton

        private Logger log = LogManager.GetCurrentClassLogger();



        private BorderManager() {
            Load();
        }

        private void Load() {
            log.Info("BorderManager Loading");
            // With no Borders folder the manager stays empty and FindBorder returns null for every
            // size.
            if (!Directory.Exists("./Borders/")) {
                log.Warn("Borders Directory does not exist");    
                isLoaded = true;
                return;
            }

            // Any exception while reading a folder is caught and only that folder is skipped, for
            // example a missing element, a number that does not parse, or a size already added
            // (Dictionary.Add throws on a duplicate key); entries added earlier stay.
            foreach (String Dir in Directory.GetDirectories("./Borders/")) {
                try {
                    if (!File.Exists(Dir + "/borders.xml")) {
                        continue;
                    }
                    XElement x = XElement.Load(Dir + "/borders.xml");

                    foreach (XElement item in x.Elements("border")) {
                        if (Convert.ToBoolean(item.Element("enabled").Value)) {
                            // The key comes from the root element's size attribute, not from the
                            // border entry, so each folder yields at most one size.
                            string size = x.Attribute("size").Value;
                            BorderParent parent = new BorderParent();
                            parent.name = item.Element("name").Value;
                            parent.Horizontal = new Border();
                            // Image paths resolve as folder/border name/path, e.g.
                            // ./Borders/A/Gold/h.png for folder A, name Gold and path h.png.
                            parent.Horizontal.File = new FileInfo(Dir + "/" + parent.name + "/" + item.Element("horizontal").Element("path").Value);
                            // Convert.ToInt16 limits every number to -32768..32767; a larger value
                            // throws and the folder is skipped.
                            parent.Horizontal.width = Convert.ToInt16(item.Element("horizontal").Element("width").Value);
                            parent.Horizontal.height = Convert.ToInt16(item.Element("horizontal").Element("height").Value);
                            XElement element = item.Element("horizontal").Element("alpha");
                            int alphaX = Convert.ToInt16(element.Attribute("x").Value);
                            int alphaY = Convert.ToInt16(element.Attribute("y").Value);
                            int alphaWidth = Convert.ToInt16(element.Attribute("width").Value);
                            int alphaHeight = Convert.ToInt16(element.Attribute("height").Value);

                            parent.Horizontal.Alpha = new Rectangle(alphaX, alphaY, alphaWidth, alphaHeight);
                            // Rotation is read from an attribute of the alpha element, not from
                            // the horizontal element itself.
                            parent.Horizontal.Rotation = Convert.ToInt16(element.Attribute("rotation") .Value);

                            parent.Vertical = new Border();
                            parent.Vertical.File = new FileInfo(Dir + "/" + parent.name + "/" + item.Element("vertical").Element("path").Value);
                            parent.Vertical.width = Convert.ToInt16(item.Element("vertical").Element("width").Value);
                            parent.Vertical.height = Convert.ToInt16(item.Element("vertical").Element("height").Value);
                            element = item.Element("vertical").Element("alpha");
                            alphaX = Convert.ToInt16(element.Attribute("x").Value);
                            alphaY = Convert.ToInt16(element.Attribute("y").Value);
                            alphaWidth = Convert.ToInt16(element.Attribute("width").Value);
                            alphaHeight = Convert.ToInt16(element.Attribute("height").Value);

                            parent.Vertical.Alpha = new Rectangle(alphaX, alphaY, alphaWidth, alphaHeight);
                            parent.Vertical.Rotation = Convert.ToInt16(element.Attribute("rotation").Value);

                            Add(size, parent);
                            // Stops after the first enabled entry, so later enabled entries in the
                            // same file are ignored.
                            break;

                        }
                    }
                } catch {

                }
            }

            isLoaded = true;
            log.Info("BorderManager Loaded");
        }

        /// <summary>
        /// Clearing first makes removed folders disappear. Load then adds new objects, so Borders
        /// handed out earlier keep their old values.
        /// </summary>
        public void Reload() {
            Clear();
            log.Info("BorderManager Cleared");
            Load();
        }

        public Border FindBorder(InputItem item, int Rotation) {
            // Uses the integer value of the print size as text, so a size whose value is 4 looks
            // up the folder whose size attribute is exactly "4"; "04" would not match.
            string key = ((int)item.PrintSize).ToString();

            log.Info("Locate Border - Size: {0}, Rotation: {1}", key, Rotation);
            BorderParent parent = null;
            if (TryGetValue(key, out parent)) {
                // Only 0 and 180 choose the horizontal border; any other value, including 90, 270
                // or -90, gives the vertical one.
                if(Rotation == 0 || Rotation == 180) {
                    log.Info("Using Border: {0}", parent.Horizontal.File.FullName);
                    return parent.Horizontal;
                } else {
                    log.Info("Using Border: {0}", parent.Vertical.File.FullName);
                    return parent.Vertical;
                }
            }

            log.Info("No Border Available");
            return null;
        }
    }

    /// <summary>
    /// Plain holder filled by Load, one per size key.
    /// </summary>
    internal class BorderParent {

        public String name;

        public Border Horizontal;

        public Border Vertical;

        public BorderParent () {

        }        
    }

    internal class Border {

        public FileInfo File;

        public int width;

        public int height;

        /// <summary>
        /// The transparent window within the border image, read from the x, y, width and height
        /// attributes of the alpha element.
        /// </summary>
        public Rectangle Alpha;

        public int Rotation { get; set; }

        public Border() {

        }
    }
}
