/*
 * Gathers a border's name and its two PNG overlays, previewing each file as it is chosen. Save
 * first checks that the name is usable as a folder name and that both overlays are set. Import
 * then measures each overlay's transparent window and copies the file into the border's folder.
 * When an existing border is edited, its enabled flag and rotations carry over. If the border was
 * renamed, its old folder is removed, and the result is copied into the original object so that
 * holders of that object see the change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using HotFolderPrint.Classes.InputManagement;
using MediaControl;
using Microsoft.Win32;
using NLog;
using TorteNia.Classes.Langs;
using Border = HotFolderPrint.Classes.InputManagement.Admin.Border;
using BorderParent = HotFolderPrint.Classes.InputManagement.Admin.BorderParent;

namespace HotFolderPrint.UI.Admin
{
    /// <summary>
    /// Imports a border, or edits the one given: a name and two PNG overlays, horizontal and
    /// vertical, each with a transparent window the photo shows through. The overlays are copied
    /// into ./Borders/&lt;hot folder&gt;/&lt;name&gt;/ as border-h.png and border-v.png.
    /// </summary>
    public partial class dBorderImport : Window
    {
        private Logger log = LogManager.GetCurrentClassLogger();
        private string _inputSize;
        /// <summary>
        /// The border passed in for editing, or null for a new import. It decides whether Save
        /// builds a fresh BorderParent or updates this one.
        /// </summary>
        private BorderParent _edited;
        /// <summary>
        /// Full paths of the chosen overlays. They are null until picked for a new import, or
        /// preset from the edited border so that Save works without re-picking.
        /// </summary>
        private string _horizontalFile;
        private string _verticalFile;

        public dBorderImport(InputItem input, string inputSize, BorderParent parent)
        {
            InitializeComponent();
            _inputSize = inputSize;
            _edited = parent;
            if (parent != null)
            {
                tbName.Text = parent.name;
                _horizontalFile = parent.Horizontal.File.FullName;
                _verticalFile = parent.Vertical.File.FullName;
                ShowOverlay(imgHorizontal, _horizontalFile);
                ShowOverlay(imgVertical, _verticalFile);
            }
            Title = GetText("ImportTitle");
            lbName.Text = GetText("Name");
            btnHorizontal.Content = GetText("Horizontal");
            btnVertical.Content = GetText("Vertical");
            btnSave.Content = GetText("Save");
            btnCancel.Content = GetText("Cancel");
        }

        /// <summary>
        /// The border imported, or the one given, updated in place.
        /// </summary>
        public BorderParent BorderParent { get; private set; }

        private static string GetText(string key)
        {
            return UIConverter.Instance.GetString("BORDER_MGMT", key, SupportedLangs.Instance.SelectedLang.CultureInfo);
        }

        /// <summary>
        /// Returns the path only when the preview loads. It returns null on cancel or on any load
        /// failure, and the callers' ?? then keeps the earlier choice.
        /// </summary>
        private string PickOverlay(System.Windows.Controls.Image preview)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "PNG|*.png";
            ofd.Multiselect = false;
            if (ofd.ShowDialog(this) != true)
                return null;
            try
            {
                ShowOverlay(preview, ofd.FileName);
            }
            catch (Exception ex)
            {
                // Any exception while loading the preview is reported with the NoTransparency
                // text.
                log.Warn("Border import: {0}", ex.Message);
                tbError.Text = GetText("NoTransparency");
                return null;
            }
            return ofd.FileName;
        }

        private static void ShowOverlay(System.Windows.Controls.Image preview, string file)
        {
            preview.Source = MediaTools.CreateImage(MediaTools.LoadImageData(file), 200, 0);
        }

        private void btnHorizontal_Click(object sender, RoutedEventArgs e)
        {
            _horizontalFile = PickOverlay(imgHorizontal) ?? _horizontalFile;
        }

        private void btnVertical_Click(object sender, RoutedEventArgs e)
        {
            _verticalFile = PickOverlay(imgVertical) ?? _verticalFile;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim();
            // The name becomes a folder name, so characters invalid in file names are rejected.
            // For example, "Gold/Red" fails because '/' is among them.
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                tbError.Text = GetText("InvalidName");
                return;
            }
            if (_horizontalFile == null || _verticalFile == null)
            {
                tbError.Text = GetText("NoOverlay");
                return;
            }
            try
            {
                // The path is relative to the working directory. Create does nothing if the folder
                // already exists, as it does when editing without a rename.
                DirectoryInfo dir = new DirectoryInfo("./Borders/" + _inputSize + "/" + name);
                dir.Create();
                BorderParent border = new BorderParent();
                border.name = name;
                border.RootDir = dir;
                // A new border starts disabled with rotation 0. An edited one keeps its flag and
                // both rotations.
                border.enabled = _edited != null && _edited.enabled;
                border.Horizontal = Import(_horizontalFile, dir, "border-h.png", _edited == null ? 0 : _edited.Horizontal.Rotation);
                border.Vertical = Import(_verticalFile, dir, "border-v.png", _edited == null ? 0 : _edited.Vertical.Rotation);

                if (_edited != null)
                {
                    // A renamed border leaves its old folder behind.
                    if (_edited.RootDir != null && _edited.RootDir.Exists &&
                        !_edited.RootDir.FullName.TrimEnd('/', '\\').Equals(dir.FullName.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase))
                    {
                        // This runs only after Import has copied both overlays into the new
                        // folder. Files the old border kept there have already been copied out.
                        // The comparison trims trailing separators and ignores case, so "…/Gold\"
                        // and "…/gold" count as the same folder and are not deleted.
                        _edited.RootDir.Delete(true);
                    }
                    // Copying into _edited keeps the caller's reference valid. BorderParent then
                    // returns that same object.
                    _edited.Copy(border);
                    border = _edited;
                }
                BorderParent = border;
                DialogResult = true;
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException, which new Bitmap raises for a file that is not a valid
                // image, is shown with the NoTransparency text. Other failures show their own
                // message.
                log.Warn("Border import: {0}", ex.Message);
                tbError.Text = GetText("NoTransparency");
            }
            catch (Exception ex)
            {
                log.Error("Border import: {0}", ex.Message);
                tbError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Finds the overlay's transparent window and copies it into the border's folder.
        /// </summary>
        private static Border Import(string file, DirectoryInfo dir, string fileName, int rotation)
        {
            Border border = new Border();
            // GDI+ keeps the file open while a Bitmap built from it lives, so the Bitmap is
            // disposed before the copy.
            using (Bitmap overlay = new Bitmap(file))
            {
                border.Alpha = AlphaRectangleFinder.FindAlphaRect(overlay);
                border.width = overlay.Width;
                border.height = overlay.Height;
            }
            border.File = new FileInfo(Path.Combine(dir.FullName, fileName));
            // The copy is skipped when the source already is the target, as when editing without
            // re-picking or renaming. File.Copy of a file onto itself would fail.
            if (!Path.GetFullPath(file).Equals(border.File.FullName, StringComparison.OrdinalIgnoreCase))
                File.Copy(file, border.File.FullName, true);
            border.Rotation = rotation;
            return border;
        }
    }
}
