/*
 * Holds an editable pair of border definitions, one for horizontal and one for vertical prints,
 * along with a name, a root folder and an enabled flag. The copy constructor builds a new object
 * with fresh Border instances. Copy instead overwrites this object in place and keeps its existing
 * Border instances, creating them only when they are null, so anything already holding them sees
 * the new values. Both paths read parent.Horizontal.File and parent.Vertical.File, so the source
 * must have both borders and both files set. Only name raises PropertyChanged.
 */
using TorteNia.Classes.Langs;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;

namespace HotFolderPrint.Classes.InputManagement.Admin {
    public class BorderParent : INotifyPropertyChanged {
        private bool _enabled;

        private string _name = string.Empty;

        public BorderParent(BorderParent parent) {
            name = parent.name;
            // RootDir is shared by reference with the source, not duplicated.
            RootDir = parent.RootDir;
            enabled = parent.enabled;
            Horizontal = new Border(parent.Horizontal);
            Vertical = new Border(parent.Vertical);
        }

        public BorderParent() {

        }

        public string name {
            get { return _name; }
            set {
                _name = value;
                PropChanged("name");
            }
        }

        /// <summary>
        /// Looked up again on every read, using the culture of the currently selected language.
        /// </summary>
        public string EnabledText => UIConverter.Instance.GetString("BORDER_MGMT", "Enabled", SupportedLangs.Instance.SelectedLang.CultureInfo);

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public DirectoryInfo RootDir { get; set; }

        public Border Horizontal { get; set; }

        public Border Vertical { get; set; }

        public void Copy(BorderParent parent) {
            name = parent.name;
            RootDir = parent.RootDir;
            enabled = parent.enabled;
            if (Horizontal == null) {
                Horizontal = new Border();
            }
            Horizontal.Copy(parent.Horizontal);
            if (Vertical == null) {
                Vertical = new Border();
            }
            Vertical.Copy(parent.Vertical);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class Border {
        public int width;

        public int height;

        public Rectangle Alpha;

        public Border(Border parent) {
            // Builds a new FileInfo from the path so the copy does not share the source's FileInfo
            // object; throws if parent.File is null.
            File = new FileInfo(parent.File.FullName);
            width = parent.width;
            height = parent.height;
            Alpha = new Rectangle(parent.Alpha.X, parent.Alpha.Y, parent.Alpha.Width, parent.Alpha.Height);
            Rotation = parent.Rotation;
        }

        public Border() { }

        public void Copy(Border parent) {
            File = new FileInfo(parent.File.FullName);
            width = parent.width;
            height = parent.height;
            Alpha = new Rectangle(parent.Alpha.X, parent.Alpha.Y, parent.Alpha.Width, parent.Alpha.Height);
            Rotation = parent.Rotation;
        }

        public FileInfo File {
            get; set;
        }

        public int Rotation { get; set; }
    }
}
