/*
 * Plain data holders for the device browser. A shared abstract base carries an ID, name, date,
 * parent link and local thumbnail and image paths. It is specialised into folders that own a child
 * list and files that add nothing. Two further records hold per-item view state and a per-device
 * summary.
 */
using System;
using System.Collections.Generic;

namespace VALSATIX.Classes {
    public abstract class PortableDeviceObject {
        protected PortableDeviceObject(string id, string name, DateTime date) {
            this.ID = id;
            this.Name = name;
            this.Date = date;
            this.Parent = null;
            this.ThumbPath = "";
            this.FullPath = "";
        }
        public string ID { get; private set; }
        public string Name { get; private set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Stays null for a tree root and is set by the enumerator only when the object is added to
        /// a folder's Files.
        /// </summary>
        public PortableDeviceObject Parent { get; set; }
        public string ThumbPath { get; set; }
        public string FullPath { get; set; }
    }
    public class PortableDeviceFolder : PortableDeviceObject {
        public PortableDeviceFolder(string id, string name, DateTime date)
            : base(id, name, date) {
            this.Files = new List<PortableDeviceObject>();
        }

        /// <summary>
        /// Holds files and subfolders together in one list, so callers tell them apart by runtime
        /// type.
        /// </summary>
        public List<PortableDeviceObject> Files { get; set; }
    }
    public class PortableDeviceFile : PortableDeviceObject {
        public PortableDeviceFile(string id, string name, DateTime date) : base(id, name, date) {
        }
    }
    public class ObjectInfo {
        public string imagename;
        public string objid;
        public DateTime created;
        public string thumbpath;
        public bool isFolder = false;
        public Object thumbContainer = null;
        public bool HasTC = false;
        public double XPos = 0;
        public double YPos = 0;
        public bool Selected = false;
    }
    public class DeviceData {
        public string Name;
        public string DeviceID;
        public string Vendor;
        public DeviceTypes DevType;

    }
}
