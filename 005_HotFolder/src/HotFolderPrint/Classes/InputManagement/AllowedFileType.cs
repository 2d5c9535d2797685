/*
 * Reads the list of accepted file extensions from the input config file and offers it as a
 * delimited string, a list, an array and a per-file check. Each FileType element under
 * /Inputs/AllowedFileTypes becomes one entry holding that element's text unchanged, in document
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace HotFolderPrint.Classes.InputManagement {
    public class AllowedFileType {
        private string ext;

        protected internal AllowedFileType(string ext) {
            this.ext = ext;
        }

        public string Ext { get { return ext; } }
    }

    public class AllowedFileTypes : List<AllowedFileType> {
        protected internal AllowedFileTypes(string configFile) {
            XPathDocument doc = new XPathDocument(configFile);
            XPathNavigator nav = doc.CreateNavigator();

            XPathNodeIterator fileIter = nav.Select("/Inputs/AllowedFileTypes/FileType");
            while (fileIter.MoveNext()) {
                String data = fileIter.Current.Value;
                Add(new AllowedFileType(data));
            }
        }

        /// <summary>
        /// Joins the extensions with '|' and no trailing separator, e.g. ".jpg" and ".png" give
        /// ".jpg|.png"; an empty list gives an empty string.
        /// </summary>
        public string SearchString {
            get {
                String str = "";
                for (int X = 0; X < Count; X++) {
                    str += this[X].Ext;
                    if (X < Count - 1) {
                        str += "|";
                    }
                }
                return str;
            }
        }

        public List<string> SearchList {
            get {
                List<string> list = new List<string>();
                foreach (AllowedFileType item in this) {
                    list.Add(item.Ext);
                }
                return list;
            }
        }

        public string[] SearchArray {
            get {
                string[] array = new string[Count];
                for (int X = 0; X < Count; X++) {
                    array[X] = this[X].Ext;
                }
                return array;
            }
        }

        /// <summary>
        /// FileInfo.Extension includes the leading dot, so only config values written with the dot
        /// can match. For example ".JPG" matches photo.jpg because case is ignored, while
        /// whitespace around a value prevents a match.
        /// </summary>
        public bool AllowsExt(FileInfo f) {
            foreach (AllowedFileType file in this) {
                if (f.Extension.Equals(file.Ext, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }
    }
}
