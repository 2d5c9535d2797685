/*
 * Holds the settings of one configured hot folder, such as its print size, enabled flag, folder,
 * border image files, mat size and matte finish choice, as filled in by InputManager.
 */
using System;
using System.Drawing;
using System.IO;
using TorteNia.Classes.Printers.Definitions;

namespace HotFolderPrint.Classes.InputManagement {
    public class InputItem {
        public Boolean Enabled { get; set; }

        public PSize PrintSize { get; set; }

        public string Name { get; set; }

        public DirectoryInfo HotFolder { get; set; }

        public FileInfo BorderV { get; set; }

        public FileInfo BorderH { get; set; }

        public SizeF Mat { get; set; }

        public bool MatteFinish { get; set; }
        
    }
}
