/*
 * Lets the user browse the folders of a portable device, tick image files and copy them into a
 * local import folder, reporting progress and failures back to the host. Init wires up the WPD
 * indexing and thumbnail events and the vhp panel's selection event, so it must run before
 * GetDevices fills devList and Explore opens a device by its index. Each folder is listed on a
 * background thread running run_ThumbLoader, which reads currentObject and selectedFiles and
 * writes into vhp. SpinWhileAbortting raises loadAbort and joins that thread before callers change
 * any of them. Progress handlers queue their UI updates on the dispatcher, and ImportMediaEvent
 * tells the host about a cancel, with a failure caption, or about a finished import, with an empty
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Threading;
using VALSATIX.Classes;
using MediaControl;
using System.IO;

namespace IXVONO.Black.Controls
{
    /// <summary>
    /// Name-value pair carried in MediaEventArgs.props; every event raised in this control sets
    /// props to null.
    /// </summary>
    public class MediaProperties
    {
        public string name;
        public string value;
    }

    /// <summary>
    /// Payload of ImportMediaEvent: action is "Cancel" with a failure caption when a listing fails,
    /// and an empty string with an empty caption when ImportFiles ends.
    /// </summary>
    public class MediaEventArgs : EventArgs
    {
        public string action;
        public string caption;
        public List<MediaProperties> props;
    }
    /// <summary>
    /// Interaction logic for DeviceExplorer.xaml
    /// </summary>
    public partial class DeviceExplorer : UserControl
    {
        /// <summary>
        /// Filled by GetDevices; Explore indexes into it, so GetDevices must have run first and the
        /// index must be in range.
        /// </summary>
        private List<DeviceData> devList;
        public WPD WPD;
        private List<string> fTypes = new List<string>();
        /// <summary>
        /// Folder being shown; null means the device root. The loader thread and the dispatcher
        /// callbacks read it, and the callers that change it stop the loader first.
        /// </summary>
        private PortableDeviceObject currentObject;
        /// <summary>
        /// Set by SpinWhileAbortting while it waits; run_ThumbLoader checks it before each item and
        /// stops adding items.
        /// </summary>
        private bool loadAbort;
        private Thread LoadThumbsWorker;
        /// <summary>
        /// Files the user ticked, possibly from several folders; membership checks match by ID.
        /// </summary>
        private List<PortableDeviceFile> selectedFiles = new List<PortableDeviceFile>();
        private bool ViewingSelectedFiles;

        public event ImportMedia ImportMediaEvent;

        public delegate void ImportMedia(object sender, MediaEventArgs e);
        public DeviceExplorer()
        {
            InitializeComponent();
            msgBox.Visibility = Visibility.Hidden;
            lblImageLoadPrompt.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Must run once before any member that uses WPD; a second call would attach every handler
        /// twice and add the extensions again.
        /// </summary>
        public void Init()
        {
            WPD = new WPD();
            vhp.SelectOneOnly = false;
            vhp.ipSelected += new MediaExplorerVHP.ImagePanelSelected(vhp_ipSelected);
            WPD.indexingobjectevent += new IndexingObjectsEvent(WPD_indexingobjectevent);
            WPD.thumbdownloadevent += new ThumbnailDownloadedEvent(WPD_thumbdownloadevent);
            fTypes.Add(".jpg");
            fTypes.Add(".bmp");
            fTypes.Add(".tif");
            fTypes.Add(".png");
        }

        /// <summary>
        /// Places the control at row 1 of a parent Grid, spanning two rows, and shows the prompt
        /// with the given text.
        /// </summary>
        public void SetupImageLoadPrompt(string txt)
        {
            Grid.SetRow(this, 1);
            Grid.SetRowSpan(this, 2);
            lblImageLoadPrompt.Visibility = Visibility.Visible;
            lblImageLoadPrompt.Text = txt;
        }
        public List<DeviceData> GetDevices()
        {
            devList = WPD.DetectDevices();
            return devList;
        }
        public void SetContent(List<VHPObjectInfo> medialist)
        {
            vhp.SetMediaList(new List<VHPObjectInfo>());
            vhp.SetMediaList(medialist);
        }

        /// <summary>
        /// Switches to device devList[indx] and lists its root on a new loader thread. All three
        /// buttons start disabled until a folder click or a file tick enables them again, and the
        /// selection is cleared, so the label shows a count of 0.
        /// </summary>
        public void Explore(int indx)
        {
            btnBack.IsEnabled = false;
            btnShowSelected.IsEnabled = false;
            btnImport.IsEnabled = false;

            // Stop any running loader before the device, selection and currentObject change.
            SpinWhileAbortting();
            DeviceData dev = devList[indx];
            selectedFiles.Clear();
            // With a null entry no device is opened, but the selection is still cleared and the
            // loader still starts.
            if (dev != null)
            {
                WPD.OpenDevice(dev.DeviceID);
            }
            // null marks the device root for run_ThumbLoader and the progress handlers.
            currentObject = null;
            LoadThumbsWorker = new Thread(run_ThumbLoader);
            LoadThumbsWorker.Start();
            // ImagesSelected is a format resource that takes the selected count as its first
            // argument.
            string s = this.FindResource("ImagesSelected") as string;
            lblImagesSelected.Text = string.Format(s, selectedFiles.Count);
        }

        /// <summary>
        /// Handles a click in the panel. A folder is opened on a new loader thread; a file is added
        /// to or removed from selectedFiles according to obj.Selected.
        /// </summary>
        private void vhp_ipSelected(VHPObjectInfo obj)
        {
            if (obj.objectinfo is PortableDeviceFolder)
            {
                btnBack.IsEnabled = true;
                // The loader is stopped before currentObject changes, because it reads
                // currentObject.
                SpinWhileAbortting();
                // Folders are never left ticked; clicking one only navigates.
                obj.Selected = false;                
                currentObject = obj.objectinfo as PortableDeviceObject;
                // Count -1 shows the "Communicating" message with the new folder name at once,
                // before the new listing reports anything.
                WPD_indexingobjectevent(null, -1, -1);
                LoadThumbsWorker = new Thread(run_ThumbLoader);
                LoadThumbsWorker.Start();
            }
            else if (obj.objectinfo is PortableDeviceFile)
            {
                btnImport.IsEnabled = true;
                btnShowSelected.IsEnabled = true;
                PortableDeviceFile f = obj.objectinfo as PortableDeviceFile;
                // The ID check keeps one entry per file, even if the same file is ticked again or
                // reached through another listing.
                if (obj.Selected == true)
                {
                    bool listed = false;
                    for (int i = 0; i < selectedFiles.Count; i++)
                    {
                        if (selectedFiles[i].ID == f.ID)
                        {
                            listed = true;
                            break;
                        }
                    }
                    if (listed == false)
                    {
                        selectedFiles.Add(f);
                    }
                }
                else
                {
                    for (int i = 0; i < selectedFiles.Count; i++)
                    {
                        if (selectedFiles[i].ID == f.ID)
                        {
                            selectedFiles.Remove(f);
                            break;
                        }
                    }
                }
                // Import and Show Selected stay enabled only while at least one file is selected.
                if (selectedFiles.Count == 0)
                {
                    btnImport.IsEnabled = false;
                    btnShowSelected.IsEnabled = false;
                }
                string s = this.FindResource("ImagesSelected") as string;
                lblImagesSelected.Text = string.Format(s, selectedFiles.Count);
            }
        }
        

        /// <summary>
        /// Blocks the caller until the loader thread ends. loadAbort makes the loader stop before
        /// its next item, Join waits for it, and the flag is reset so the next loader starts
        /// unaborted. The caller waits for any GetThumb call already running.
        /// </summary>
        private void SpinWhileAbortting()
        {
            if (LoadThumbsWorker != null)
            {
                if (LoadThumbsWorker.IsAlive)
                {
                    loadAbort = true;
                    LoadThumbsWorker.Join();
                    loadAbort = false;
                }
            }
        }

        delegate void UpdateScreenDel();
        /// <summary>
        /// Updates the panel's timeline for the loader, and (count, total) picks the case. When
        /// both are positive the bar gets count/total of the timeline width; for example, 3 of 12
        /// at 400 px gives 100 px. When both are -1 the host is told to cancel. Any other pair,
        /// such as count 0 for the first thumbnail at index 0, resets the bar to 0.
        /// </summary>
        private void WPD_thumbdownloadevent(object sender, int count, int total)
        {

            UpdateScreenDel screenDel = delegate()
            {
                // Any indexing message is hidden once thumbnail progress arrives.
                if (msgBox.Visibility == Visibility.Visible)
                {
                    msgBox.Visibility = Visibility.Hidden;
                }
                if (total > 0 && count > 0)
                {
                    double fraction = (double)count / total;
                    vhp.timeLineProgress.Width = vhp.timeLine.ActualWidth * fraction;
                    // A bar at exactly full width is drawn 5 px short; for example, 12 of 12 at
                    // 400 px gives 395 px.
                    if (vhp.timeLineProgress.Width == vhp.timeLine.ActualWidth)
                    {
                        vhp.timeLineProgress.Width = vhp.timeLine.ActualWidth - 5;
                    }
                    string s = this.FindResource("Downloading") as string;
                    vhp.timeLineStatus.Text = string.Format(s, count, total);
                }
                else if (total == -1 && count == -1)
                {
                    // -1/-1 means there was no folder to list, and the host is asked to cancel
                    // with a failure caption.
                    // currentObject is null at the device root; the caption is then the one
                    // run_ThumbLoader's catch uses.
                    string v = currentObject != null ? this.FindResource("Communicating") + " " + currentObject.Name + " " + this.FindResource("Failed") : this.FindResource("CommunicationFailed") as string;
                    if (ImportMediaEvent != null)
                    {
                        ImportMediaEvent(this, new MediaEventArgs() { action = "Cancel", caption = v, props = null });
                    }
                }
                else
                {
                    vhp.timeLineProgress.Width = 0;
                }
            };
            try
            {
                // BeginInvoke queues the update at Render priority and returns at once, so the
                // loader thread never waits for the UI; exceptions thrown while queuing are
                // swallowed.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, screenDel);
            }
            catch (Exception)
            {
                
            }
        } 

        /// <summary>
        /// Shows msgBox with a status line. Count -1 builds it from the Communicating resource and
        /// the folder name; any other count adds the Indexing, Found and Items resources around the
        /// count. vhp_ipSelected calls this directly with -1 before it starts a listing.
        /// </summary>
        private void WPD_indexingobjectevent(object sender, int count, int total)
        {
            UpdateScreenDel screenDel = delegate()
            {
                if (msgBox.Visibility == System.Windows.Visibility.Hidden)
                {
                    msgBox.Visibility = Visibility.Visible;
                }
                // At the device root currentObject is null and there is no folder name.
                string name = currentObject != null ? currentObject.Name : "";
                if (count == -1)
                {
                    txtMsg.Text = this.FindResource("Communicating") + " " + name;
                }
                else
                {
                    txtMsg.Text = this.FindResource("Indexing") + " " + name + " "
                                                                    + this.FindResource("Found") + " " + count + " " +
                                                                    this.FindResource("Items");
                }
            };
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, screenDel);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Runs on LoadThumbsWorker. It resolves the folder to show from currentObject, refills vhp
        /// with one item for each child and downloads any missing thumbnails. It ends with a final
        /// progress call: count equal to total when a folder was listed, or -1/-1 when there was
        /// none.
        /// </summary>
        private void run_ThumbLoader()
        {
            // Resets the shared flag so this run starts unaborted.
            loadAbort = false;
            
            try
            {
                PortableDeviceObject currentfolder = null;
                // At the root the list is fetched with a null object; an exception here goes to
                // the outer catch, which raises Cancel itself.
                if (currentObject == null)
                {
                    currentfolder = WPD.GetFileList(currentObject);
                }
                else if (currentObject is PortableDeviceFolder)
                {
                    // A folder with no cached Files is fetched from the device, and a failed fetch
                    // leaves currentfolder null, which leads to the -1/-1 path rather than the
                    // outer catch. A folder that already holds files is reused without talking to
                    // the device, so an empty folder is fetched again on every visit.
                    if ((currentObject as PortableDeviceFolder).Files.Count == 0)
                    {
                        try
                        {
                            currentfolder = WPD.GetFileList(currentObject);
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                    else
                    {
                        currentfolder = currentObject;
                    }
                }
                List<VHPObjectInfo> mediap = new List<VHPObjectInfo>();
                // The panel is emptied first and items are then added one at a time, so the view
                // fills while thumbnails download.
                vhp.SetMediaList(mediap);
                PortableDeviceFolder folder = currentfolder as PortableDeviceFolder;
                if (folder != null)
                {
                    for (int i = 0; i < folder.Files.Count; i++)
                    {

                        // Checked before each item, so a waiting Join returns after at most one
                        // more thumbnail download.
                        if (loadAbort)
                        {
                            break;
                        }
                        VHPObjectInfo item = new VHPObjectInfo();
                        item.labeltext = folder.Files[i].Name;
                        item.objectinfo = folder.Files[i];
                        // Keeps the ticks on files already in selectedFiles when a folder is shown
                        // again.
                        item.Selected = IsSelected(folder.Files[i]);

                        if (folder.Files[i] is PortableDeviceFolder)
                        {
                            item.Thumbnail = "Res\\Images\\folder_256.png";
                        }
                        else
                        {
                            // A file without a ThumbPath gets its thumbnail through WPD.GetThumb
                            // and a progress report with i, the zero-based index. A file with a
                            // ThumbPath reuses it and sends no report.
                            if (folder.Files[i].ThumbPath == "")
                            {
                                item.Thumbnail = WPD.GetThumb(folder.Files[i] as PortableDeviceFile);
                                WPD_thumbdownloadevent(null, i, folder.Files.Count);
                            }
                            else
                            {
                                item.Thumbnail = folder.Files[i].ThumbPath;
                            }
                        }
                        vhp.AddToMediaList(item);
                    }
                }
                // Sent after an abort as well. For a listed folder the bar ends full (5 px short);
                // for an empty one count and total are 0 and the bar resets.
                if (folder != null)
                {
                    WPD_thumbdownloadevent(null, folder.Files.Count, folder.Files.Count);
                }
                else
                {
                    // -1/-1 makes WPD_thumbdownloadevent raise Cancel.
                    WPD_thumbdownloadevent(null, -1, -1);
                }
            }
            catch (Exception)
            {
                //We have lost communication - about to be disconnected
                string s = "";
                if (currentObject != null)
                {
                    s = this.FindResource("Communicating") + " " + currentObject.Name + " " + this.FindResource("Failed");
                }
                else
                {
                    s = this.FindResource("CommunicationFailed") as string;
                }
                if (ImportMediaEvent != null)
                {
                    // Raised here on the loader thread itself, whereas the -1/-1 path raises it
                    // from the dispatcher.
                    ImportMediaEvent(this, new MediaEventArgs() { action = "Cancel", caption = s, props = null });
                }
            }
        }

        /// <summary>
        /// Compares IDs against selectedFiles one by one; only files are ever added, so a folder
        /// matches only if it shares an ID with a selected file.
        /// </summary>
        private bool IsSelected(PortableDeviceObject portableDeviceObject)
        {
            for (int i = 0; i < selectedFiles.Count; i++)
            {
                if(selectedFiles[i].ID == portableDeviceObject.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the panel, then asks WPD to close the open device.
        /// </summary>
        internal void CloseCurrentDevice()
        {
            vhp.SetMediaList(new List<VHPObjectInfo>());
            WPD.CloseCurrentDevice();
        }



        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack();
        }

        /// <summary>
        /// Moves to currentObject.Parent and reloads it on a new loader thread. Back is disabled at
        /// the root (null currentObject), when the current folder has no parent, or when the new
        /// folder itself has no parent.
        /// </summary>
        public void NavigateBack()
        {
            SpinWhileAbortting();
            if (currentObject != null)
            {
                if (currentObject.Parent != null)
                {

                    vhp.SetMediaList(new List<VHPObjectInfo>());
                    currentObject = currentObject.Parent;
                    if (currentObject.Parent == null)
                    {
                        btnBack.IsEnabled = false;
                    }
                    LoadThumbsWorker = new Thread(run_ThumbLoader);
                    LoadThumbsWorker.Start();
                }
                else
                {
                    btnBack.IsEnabled = false;
                }
            }
            else
            {
                btnBack.IsEnabled = false;
            }
        }

        /// <summary>
        /// ImportFiles runs on a new thread, while its progress reaches the overlay through the
        /// dispatcher.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            MediaEventArgs me = new MediaEventArgs();
            me.action = "Import Media";
            
            me.caption = "WPD\\Import";
            Thread t = new Thread(ImportFiles);
            t.Start();
        }

        /// <summary>
        /// Replaces the panel with the files in selectedFiles, all ticked, using their ThumbPath as
        /// the thumbnail, and swaps the Show Selected button for Show All Files.
        /// </summary>
        private void btnShowSelected_Click(object sender, RoutedEventArgs e)
        {

            List<VHPObjectInfo> selfile = new List<VHPObjectInfo>();
            for (int i = 0; i < selectedFiles.Count; i++)
            {
                VHPObjectInfo m = new VHPObjectInfo();
                m.objectinfo = selectedFiles[i];
                m.labeltext = selectedFiles[i].Name;
                m.Thumbnail = selectedFiles[i].ThumbPath;
                m.Selected = true;
                selfile.Add(m);
            }
            vhp.SetMediaList(new List<VHPObjectInfo>());
            vhp.SetMediaList(selfile);
            ViewingSelectedFiles = true;
            btnShowSelected.Visibility = Visibility.Collapsed;
            btnShowAllFiles.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Copies the selected files into WPD\Import, relative to the current directory. Earlier
        /// imports of the session stay there, as their photos may be in a layout or the cart; the
        /// folder is emptied when the session ends.
        /// </summary>
        public void ImportFiles()
        {
            int counter = 0;
            int max = 0;
            // Creates the folder under the current directory if it is missing; existing contents
            // are kept.
            Directory.CreateDirectory("WPD\\Import");

            max = selectedFiles.Count;
            try
            {
                for (int i = 0; i < selectedFiles.Count; i++)
                {
                    // The full image is fetched from the device before FullPath is copied below.
                    WPD.GetImage(selectedFiles[i]);
                    // Only the file name after the last backslash is kept for both targets.
                    string thumname = "WPD\\Import\\" + selectedFiles[i].ThumbPath.Substring(selectedFiles[i].ThumbPath.LastIndexOf('\\') + 1);
                    string fullname = "WPD\\Import\\" + selectedFiles[i].FullPath.Substring(selectedFiles[i].FullPath.LastIndexOf('\\') + 1);
                    string newthumname = thumname;
                    string newfullname = fullname;
                    
                    int ind = 1;
                    // A clash is tested on the thumbnail name, and the same (n) suffix goes before
                    // the extension of both names; for example, an existing img.jpg gives
                    // img(1).jpg, then img(2).jpg.
                    while (File.Exists(newthumname))
                    {
                        newthumname = thumname.Substring(0, thumname.LastIndexOf('.')) + "(" + ind + ")" + thumname.Substring(thumname.LastIndexOf('.'));
                        newfullname = fullname.Substring(0, fullname.LastIndexOf('.')) + "(" + ind + ")" + fullname.Substring(fullname.LastIndexOf('.'));
                        ind++;
                    }
                    fullname = newfullname;
                    File.Copy(selectedFiles[i].ThumbPath, newthumname);
                    File.Copy(selectedFiles[i].FullPath, fullname);
                    counter++;
                    // The overlay gets progress after each thumbnail and full-image pair is
                    // copied.
                    md_FileDownloaded(null, counter, max);
                    
                }
            }
            catch (Exception)
            {
                
                // On failure the files copied so far are kept. The completion event below still
                // fires.
            }
            // The pair (0, 0) hides the overlay and resets the bar.
            md_FileDownloaded(null, 0, 0);
            if (ImportMediaEvent != null)
            {
                // Empty action and caption tell the host the import is over, including when the
                // catch ended it early.
                ImportMediaEvent(this, new MediaEventArgs() { action = "", caption = "", props = null });
            }
        }

        /// <summary>
        /// Copies contentId into WPD\Import under its own file name, adding (1), (2) and so on
        /// before the extension until the name is free; for example, pic.jpg becomes pic(1).jpg if
        /// pic.jpg exists. The chosen name is returned through contentOrigName, and any exception
        /// gives false. If the exception comes before a name is chosen, contentOrigName stays equal
        /// to contentId.
        /// </summary>
        private bool GetFile(string contentId, out string contentOrigName)
        {
            bool success = true;
            contentOrigName = contentId;
            try
            {

                string name = contentId.Substring(contentId.LastIndexOf('\\') + 1);
                string tempName = name;
                string ext = name.Substring(name.LastIndexOf('.'));
                string importName = "WPD\\Import\\" + name;
                int i = 1;
                while (File.Exists(importName))
                {
                    name = tempName.Substring(0, tempName.LastIndexOf('.'));
                    name += "(" + i + ")" + ext;
                    i++;
                    importName = "WPD\\Import\\" + name;
                }
                contentOrigName = name;
                if (!Directory.Exists("WPD\\Import"))
                {
                    Directory.CreateDirectory("WPD\\Import");
                }
                File.Copy(contentId, "WPD\\Import\\" + name);
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Shows gImportShader with the progress bar while both max and count are positive, and
        /// hides and zeroes it for any other pair. Updates are queued at Input priority from the
        /// import thread.
        /// </summary>
        private void md_FileDownloaded(object sender, int count, int max)
        {
            UpdateScreenDel screenDel = delegate()
            {
                if (max > 0 && count > 0)
                {
                    gImportShader.Visibility = Visibility.Visible;
                    pbImageImport.Maximum = max;
                    pbImageImport.Minimum = 0;
                    pbImageImport.Value = count;
                    string s = this.FindResource("DownloadingFiles") as string;
                    txtImportCount.Text = string.Format(s, count, max);
                }
                else
                {
                    gImportShader.Visibility = Visibility.Collapsed;
                    pbImageImport.Maximum = 0;
                    pbImageImport.Minimum = 0;
                    pbImageImport.Value = 0;
                }
            };
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, screenDel);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Leaves the selected-files view by reloading currentObject. At the device root
        /// currentObject is null, so nothing is reloaded and the Show All Files button stays
        /// visible.
        /// </summary>
        private void btnShowAllFiles_Click(object sender, RoutedEventArgs e)
        {
            SpinWhileAbortting();
            if (currentObject != null)
            {
                vhp.SetMediaList(new List<VHPObjectInfo>());
                if (currentObject.Parent == null)
                {
                    btnBack.IsEnabled = false;
                }
                LoadThumbsWorker = new Thread(run_ThumbLoader);
                LoadThumbsWorker.Start();

                btnShowAllFiles.Visibility = Visibility.Collapsed;
                btnShowSelected.Visibility = Visibility.Visible;
                
            }
        }
    }
}
