/*
 * Drives the login and import dialog for a web photo provider: it picks the provider, logs in on a
 * worker thread, lists albums and then one album's images, lets the user tick images, downloads
 * them and moves the files into WPD\Import. The calls happen in order: set workspace, call
 * SeletProvider to choose the provider and hook its events, call Login to show the control, then
 * the user's login click starts the worker thread, which asks for albums. Picking an album asks
 * for its images, and the import click starts the download whose completion raises
 * ImportMediaEvent. Provider callbacks update the shared lists (myalbums, myimages, importimages
 * and the three observable collections) and queue screen changes through the control's Dispatcher.
 * Close unhooks everything that SeletProvider and the constructor hooked into UserLogin, and
 * clears all state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IXVONO.Black.Controls;
using Black;
using WebProviders;
using System.Windows.Resources;
using MediaControl;
using HotFolderPrint.Commons;


namespace IXVONO.Black.Classess
{  
    class LoadFromWebSite
    {
        /// <summary>
        /// The one UserLogin control is built once and reused; Login adds it to workspace and Close
        /// removes it again.
        /// </summary>
        UserLogin ul = new UserLogin();
        public Grid workspace;
        public webProvider Provider;

        string username="";
        string password="";

        /// <summary>
        /// Album entries handed to albumpanel; only albums with a positive Count are added, and the
        /// list is cleared in Login and Close.
        /// </summary>
        List<VHPProductInfo> myalbums = new List<VHPProductInfo>();
        /// <summary>
        /// Entries for the open album's images; its Count drives the progress bar, and it is
        /// cleared each time an album is opened.
        /// </summary>
        List<VHPObjectInfo> myimages = new List<VHPObjectInfo>();
        /// <summary>
        /// Images the user has ticked, one per ID. It is kept across album switches, so picks from
        /// several albums add up, and it is passed to Provider.Download and later walked by
        /// Provider_DownloadComplete.
        /// </summary>
        List<imageItem> importimages = new List<imageItem>();

        private ThreadSafeObservableCollection<userItem> _Friends = new ThreadSafeObservableCollection<userItem>();
        public ThreadSafeObservableCollection<userItem> Friends { get { return _Friends; } }

        private ThreadSafeObservableCollection<albumItem> _Albums = new ThreadSafeObservableCollection<albumItem>();
        public ThreadSafeObservableCollection<albumItem> Albums { get { return _Albums; } }

        private ThreadSafeObservableCollection<imageItem> _Images = new ThreadSafeObservableCollection<imageItem>();
        public ThreadSafeObservableCollection<imageItem> Images { get { return _Images; } }

        


        /// <summary>
        /// Hooks the two panel selection events once for the object's lifetime; Close does not
        /// unhook them.
        /// </summary>
        public LoadFromWebSite()
        {
            ul.spoptions.Visibility = Visibility.Collapsed;
            ul.imagepanel.Visibility = Visibility.Collapsed;
            ul.albumsgrid.Visibility = Visibility.Collapsed;
            ul.importimagesgrid.Visibility = Visibility.Collapsed;
            //selected 
            ul.albumpanel.ipSelected += new VirtualizedHProductPanel.ImagePanelSelected(albumpanel_ipSelected);
            ul.imagepanel.ipSelected += new MediaExplorerVHP.ImagePanelSelected(imagepanel_ipSelected);
        }

        /// <summary>
        /// Keeps importimages in step with a tick box. Ticking adds the image only if no entry has
        /// the same ID. Unticking removes the first entry with that ID. For example, ticking ID 7
        /// twice leaves one entry, and unticking it leaves none.
        /// </summary>
        void imagepanel_ipSelected(VHPObjectInfo obj)
        {
            imageItem image = obj.objectinfo as imageItem;
            bool alreadyListed = false;
            if (image != null)
            {
                if (obj.Selected)
                {
                    if (importimages.Count > 0)
                    {
                        for (int i = 0; i < importimages.Count; i++)
                        {
                            if (importimages[i].ID == image.ID)
                            {
                                alreadyListed = true;
                            }

                        }

                    }
                    if (alreadyListed == false)
                    {
                        importimages.Add(image);
                    }
                }
                else
                {
                    if (importimages.Count > 0)
                    {
                        for (int i = 0; i < importimages.Count; i++)
                        {
                            if (importimages[i].ID == image.ID)
                            {
                                importimages.RemoveAt(i);
                                break;
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Switches from the album grid to the image grid for the chosen album. The album field is
        /// set here because provider_ImageProgressChanged reads album.Count for its progress bar.
        /// </summary>
        void albumpanel_ipSelected(VHPProductInfo obj)
        {
            ul.albumsgrid.Visibility = Visibility.Collapsed;
            ul.imagesgrid.Visibility = Visibility.Visible;
            ul.balbums.Visibility = Visibility.Collapsed;
            ul.imagepanel.Visibility = Visibility.Visible;
            ul.spoptions.Visibility = Visibility.Visible;

            album = (albumItem)obj.objectinfo;
            ul.lblalbumname.Text = album.Title;
            ul.lblrequestimages.Text = "Requesting Images for Album...";
            ul.lblrequestimages.Visibility = Visibility.Visible;
            // The panel and myimages are emptied before LoadImages so the progress count restarts
            // at zero for this album.
            ul.imagepanel.SetMediaList(new List<VHPObjectInfo>());
            myimages.Clear();
            LoadImages(album);
        }




        /// <summary>
        /// Raised after Close when the user cancels the login, or clicks import with nothing
        /// ticked.
        /// </summary>
        public delegate void CancelWebLoader();
        public event CancelWebLoader CancelWebloaderEvent;

        /// <summary>
        /// Raised once after every downloaded image has been moved, with action "webloader".
        /// </summary>
        public delegate void ImportMedia(object sender, MediaEventArgs e);
        public event ImportMedia ImportMediaEvent;

        /// <summary>
        /// Takes the provider of the given type from webProviders.Instance, sets the logo and
        /// titles, hooks every provider event and resets the screen. The loops do not break, so if
        /// two providers share a type, the last one is used.
        /// </summary>
        public void SeletProvider(webProvider.ProviderTypes from)
        {
            if (from == webProvider.ProviderTypes.Facebook)
            {
                for (int i = 0; i < webProviders.Instance.Count; i++)
                {

                    if (webProviders.Instance[i].ProviderType == webProvider.ProviderTypes.Facebook)
                    {
                        Provider = webProviders.Instance[i];
                        
                    }

                }
                ul.providerLogo.Source = MediaTools.CreateImage(MediaTools.LoadImageData("Res\\Images\\input_facebook.png"), 150, 0);
                ul.lblTitle.Text = "Please Login to Facebook";
                ul.lblTitle1.Text = "Logging in to Facebook...";
            }
            else if (from == webProvider.ProviderTypes.Picasa)
            {
                for (int i = 0; i < webProviders.Instance.Count; i++)
                {

                    if (webProviders.Instance[i].ProviderType == webProvider.ProviderTypes.Picasa)
                    {
                        Provider = webProviders.Instance[i];
                    }

                }
                ul.providerLogo.Source = MediaTools.CreateImage(MediaTools.LoadImageData("Res\\Images\\input_picasa.png"), 150, 0);
                ul.lblTitle.Text = "Please Login to Picasa";
                ul.lblTitle1.Text = "Logging in to Picasa...";
            }
            else if (from == webProvider.ProviderTypes.LifePics)
            {
                for (int i = 0; i < webProviders.Instance.Count; i++)
                {

                    if (webProviders.Instance[i].ProviderType == webProvider.ProviderTypes.LifePics)
                    {
                        Provider = webProviders.Instance[i];
                    }

                }
                ul.providerLogo.Source = MediaTools.CreateImage(MediaTools.LoadImageData("Res\\Images\\input_lifepics.png"), 150, 0);
                ul.lblTitle.Text = "Please Login to Lifepics";
                ul.lblTitle1.Text = "Logging in to Lifepics...";
            }
            else if (from == webProvider.ProviderTypes.SmugMug)
            {
                for (int i = 0; i < webProviders.Instance.Count; i++)
                {

                    if (webProviders.Instance[i].ProviderType == webProvider.ProviderTypes.SmugMug)
                    {
                        Provider = webProviders.Instance[i];
                    }

                }
                ul.providerLogo.Source = MediaTools.CreateImage(MediaTools.LoadImageData("Res\\Images\\input_smugmug.png"), 150, 0);
                ul.lblTitle.Text = "Please Login to Smugmug";
                ul.lblTitle1.Text = "Logging in to Smugmug...";
            }

            ul.providerLogo1.Source = ul.providerLogo.Source;
            // These handlers are removed one for one in Close; removal with a new delegate works
            // because delegates compare equal by target and method.
            Provider.AlbumProgressChanged += new webProvider.AlbumProgressChange(provider_AlbumProgressChanged);
            Provider.AlbumProgressCompleted += new webProvider.AlbumProgressComplete(Provider_AlbumProgressCompleted);
            Provider.ImageProgressChanged +=new webProvider.ImageProgressChange(provider_ImageProgressChanged);
            Provider.FriendsProgressChanged +=new webProvider.FriendsProgressChange (provider_FriendsProgressChanged);
            Provider.DownloadProgressChanged += new webProvider.downloadProgressChanged(provider_DownloadProgressChanged);
            Provider.FriendsProgressCompleted +=new webProvider.FriendsProgressComplete(provider_FriendsProgressCompleted);
            Provider.ImageProgressCompleted +=new webProvider.ImageProgressComplete(Provider_ImageProgressCompleted);
            Provider.AnErrorWasEncountered +=new webProvider.anErrorWasEncountered(Provider_AnErrorWasEncountered);
            Provider.DownloadComplete +=new webProvider.downloadComplete(Provider_DownloadComplete);
            ul.txtBoxUsername.Text = "";
            ul.txtPassword.Password = "";
            ul.OnLogin += new UserLogin.LoginClicked(ul_OnLogin);
            ul.OnImport += new UserLogin.ImportClicked(ul_OnImport);

            //reset webload screen
            ul.lblstatus.Visibility = Visibility.Collapsed;
            ul.lblstatus_info.Visibility = Visibility.Collapsed;
            ul.albumsgrid.Visibility = Visibility.Collapsed;
            ul.imagesgrid.Visibility = Visibility.Collapsed;
            ul.balbums.Visibility = Visibility.Collapsed;
            ul.imagepanel.Visibility = Visibility.Collapsed;
            ul.pleaseWait.Visibility = Visibility.Collapsed;
            ul.spoptions.Visibility = Visibility.Collapsed;
            ul.importimagesgrid.Visibility = Visibility.Collapsed;
            ul.btOk.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs after Provider.Download finishes, with importimages as it was passed to Download.
        /// </summary>
        void Provider_DownloadComplete()
        {
            // Each selected image's full-resolution file and thumbnail are moved into WPD\Import.
            // The thumbnail is renamed to the full-res base name plus "_thumb" and the full-res
            // extension, so "beach.jpg" gives "WPD\Import\beach_thumb.jpg". A name already taken
            // gets "(n)" on both, as a device import does: "beach(1).jpg", "beach_thumb(1).jpg".
            // An image whose download failed has no FullResImage and is left out.
            string target="";
            for (int i = 0; i < importimages.Count; i++)
            {
                if(!Directory.Exists("WPD\\Import"))
                {
                        Directory.CreateDirectory("WPD\\Import");
                }
                if (importimages[i].FullResImage == null)
                {
                    continue;
                }
                // The base name runs up to the last '.', so "my.photo.jpg" gives
                // "WPD\Import\my.photo".
                target="WPD\\Import\\"+ importimages[i].FullResImage.Name.Substring(0,importimages[i].FullResImage.Name.LastIndexOf('.'));
                string suffix = "";
                // Both names are tested together so the photo and its thumbnail always get the
                // same suffix; n counts up from 1 until neither name exists.
                for (int n = 1; File.Exists(target + suffix + importimages[i].FullResImage.Extension) || File.Exists(target + "_thumb" + suffix + importimages[i].FullResImage.Extension); n++)
                {
                    suffix = "(" + n + ")";
                }
                string full = target + suffix + importimages[i].FullResImage.Extension;
                File.Move(importimages[i].FullResImage.FullName, full);
                // target is reused from here on as the thumbnail's path.
                target+="_thumb"+suffix+importimages[i].FullResImage.Extension;
               
                // A thumbnail that failed to download is made from the photo.
                if (File.Exists(importimages[i].Thumbnail))
                {
                    File.Move(importimages[i].Thumbnail, target);
                }
                else
                {
                    File.Copy(full, target);
                }
            }


            // The event is raised once, after all files have been moved.
            if (ImportMediaEvent != null)
            {
                MediaEventArgs m = new MediaEventArgs();
                m.action = "webloader";
                ImportMediaEvent(this, m);
            }

        }

        /// <summary>
        /// Shows "Request failed." and brings back the albums button, so the user can return to the
        /// album list.
        /// </summary>
        void Provider_AnErrorWasEncountered()
        {
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {

                ul.balbums.Visibility = Visibility.Visible;
                ul.lblrequestimages.Text = "Request failed.";
                ul.lblrequestimages.Visibility = Visibility.Visible;

                return;
            });
            try
            {
                // BeginInvoke queues the update for the UI thread and returns at once; an
                // exception raised while queuing is caught and dropped.
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// Once every image of the album has arrived, the panel is loaded with the full myimages
        /// list and the "Requesting" label is hidden.
        /// </summary>
        void Provider_ImageProgressCompleted()
        {
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                if (ul.lblrequestimages.Visibility == Visibility.Visible)
                    ul.lblrequestimages.Visibility = Visibility.Collapsed;
                ul.balbums.Visibility = Visibility.Visible;
                ul.imagepanel.SetMediaList(myimages);

                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }


        /// <summary>
        /// Runs when the album list is complete. It shows the media page and gives albumpanel the
        /// albums with a Count above zero.
        /// </summary>
        void Provider_AlbumProgressCompleted()
        {
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                ul.logingrid.Visibility = Visibility.Collapsed;
                ul.pleaseWait.Visibility = Visibility.Collapsed;
                ul.mediapage.Visibility = Visibility.Visible;
                ul.albumsgrid.Visibility = Visibility.Visible;
                ul.imagesgrid.Visibility = Visibility.Collapsed;
                ul.spoptions.Visibility = Visibility.Visible;


                if (_Albums.Count > 0)
                {
                    for (int i = 0; i < _Albums.Count; i++)
                    {
                        // Count is converted here, so an album reporting "0" is left out. For
                        // example, counts 12, 0 and 3 give two entries.
                        if (Convert.ToInt32(_Albums[i].Count) > 0)
                        {
                            VHPProductInfo vp = new VHPProductInfo();
                            vp.labeltext = _Albums[i].Title;
                            vp.objectinfo = _Albums[i];
                            vp.Thumbnail = _Albums[i].Thumbnail;
                            myalbums.Add(vp);
                        }
                    }
                    ul.albumpanel.SetMediaList(myalbums);
                }
                else
                {
                    ul.albumpanel.SetMediaList(new List<VHPProductInfo>()); // this is needed a clear. 

                    ul.mediapage.Visibility = Visibility.Collapsed;
                    ul.albumsgrid.Visibility = Visibility.Collapsed;
                    ul.pleaseWait.Visibility = Visibility.Visible;
                    ul.lblstatus.Visibility = Visibility.Visible;
                    ul.lblstatus_info.Visibility = Visibility.Visible;
                    ul.lblstatus.Text = "Login Failed.";
                    ul.lblalbumname.Text = "";
                    ul.lblstatus_info.Text = "";
                    ul.lblstatus.Visibility = Visibility.Visible;
                    ul.btOk.Visibility = Visibility.Visible;
                }

                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        void provider_FriendsProgressCompleted()
        {
            
        }

        /// <summary>
        /// Shows download progress as current over Total+1; for example, current 3 and Total 4 show
        /// "(3/5)".
        /// </summary>
        void provider_DownloadProgressChanged(System.IO.FileInfo fullRes,int current, int Total)
        {
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                
                ul.lblimportcount.Text = "(" + current + "/" + (Total+1) + ")";
                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// Friends are only collected into the observable collection; nothing else here reads them.
        /// </summary>
        void provider_FriendsProgressChanged(userItem user)
        {
            _Friends.Add(user);
        }

        /// <summary>
        /// Called once per image of the album being loaded. It records the image, stores its
        /// thumbnail under downloads, builds a panel entry and queues a progress bar update.
        /// </summary>
        void provider_ImageProgressChanged(imageItem image)
        {
            _Images.Add(image);
            Uri uri = new Uri(image.Thumbnail, System.UriKind.RelativeOrAbsolute);

            //Handle possibility that thumbnail is local
            if (!image.Thumbnail.StartsWith("download"))
            {
                // The file name comes from the image ID with invalid characters replaced, so two
                // images share a thumbnail file only if their IDs map to the same name.
                string thumbName = ToFileName(Convert.ToString(image.ID)) + ".png";
                WebClient webClient = new WebClient();
                // A thumbnail that fails to download is ignored, as an album's is: the image is
                // listed without a picture, and the import makes its thumbnail from the photo.
                try
                {
                    webClient.DownloadFile(uri, @"downloads\" + thumbName);
                    image.Thumbnail = @"downloads\" + thumbName;
                }
                catch (Exception)
                {
                }
            }

            VHPObjectInfo vp = new VHPObjectInfo();
                        
            vp.labeltext = image.Name;
            vp.objectinfo = image;
            vp.Thumbnail = image.Thumbnail;
            // An image already in importimages is shown ticked, so reopening an album keeps the
            // earlier picks.
            if (importimages.Count > 0)
            {
                for (int i = 0; i < importimages.Count; i++)
                {
                    if (importimages[i].ID == image.ID)
                    {
                        vp.Selected = true; //make sure to selected loaded object.    
                    }
                }
            }
            ul.imagepanel.AddToMediaList(vp);
            myimages.Add(vp);


            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                // album is read when the queued update runs, so it reflects the album last picked.
                int albumImageCount = Convert.ToInt32(album.Count);
                if (myimages.Count > 0 && albumImageCount >0)
                {
                    // The bar width is the share of images received; 30 of 120 gives 0.25 of the
                    // timeline width. A bar that reaches the full width is drawn 5 units shorter.
                    double percent = (double)myimages.Count / (double)albumImageCount;
                    ul.imagepanel.timeLineProgress.Width = ul.imagepanel.timeLine.ActualWidth * percent;
                    if (ul.imagepanel.timeLineProgress.Width == ul.imagepanel.timeLine.ActualWidth)
                    {
                        ul.imagepanel.timeLineProgress.Width = ul.imagepanel.timeLine.ActualWidth - 5;
                    }

                    // The "Downloading" resource is used as the format string, with the count
                    // received and the album's total as its two arguments.
                    string downloading = ul.FindResource("Downloading") as string;
                    ul.imagepanel.timeLineStatus.Text = string.Format(downloading, myimages.Count, albumImageCount);
                }
                if (ul.lblrequestimages.Visibility == Visibility.Visible)
                    ul.lblrequestimages.Visibility = Visibility.Collapsed;


                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

            
        }

        /// <summary>
        /// Adds the album, shows its title as status, and stores its thumbnail under downloads.
        /// </summary>
        void provider_AlbumProgressChanged(albumItem album)
        {
            _Albums.Add(album);
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                ul.lblstatus_info.Text = album.Title;
                ul.lblstatus_info.Visibility = Visibility.Visible;
                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

            try
            {
                Uri uri = new Uri(album.Thumbnail, System.UriKind.RelativeOrAbsolute);
                WebClient webClient = new WebClient();
                // The album is already in _Albums, so the count gives a 1-based file name: the
                // first album is saved as downloads\1.png. If the download fails, the remote
                // thumbnail address is kept.
                webClient.DownloadFile(uri, @"downloads\" + _Albums.Count + ".png");
                album.Thumbnail = @"downloads\" + _Albums.Count + ".png";
            }
            catch (Exception)
            {
            }
            
        }
        /// <summary>
        /// The album that was last opened, set by albumpanel_ipSelected.
        /// </summary>
        albumItem album;
        /// <summary>
        /// On cancel, the dialog is closed and then CancelWebloaderEvent is raised. Otherwise the
        /// credentials are read here, on the UI thread, before the worker thread starts.
        /// </summary>
        void ul_OnLogin(bool canceled)
        {
            if (!canceled)
            {
                ul.logingrid.Visibility = Visibility.Collapsed;
                ul.pleaseWait.Visibility = Visibility.Visible;
                username = ul.txtBoxUsername.Text;
                password = ul.txtPassword.Password;
                // _loginthread takes an object, so the thread is built with a parameterized start,
                // and Start() passes null.
                Thread loginthread = new Thread(this._loginthread);
                loginthread.Start();
            }
            else
            {
                Close();
                if (CancelWebloaderEvent != null)
                {
                    // The event is copied to a local first, so a handler removed between the null
                    // check and the call cannot leave a null delegate.
                    CancelWebLoader d = CancelWebloaderEvent;
                    d();
                }


            }
        }

        /// <summary>
        /// Starts the download of the ticked images. With nothing ticked, it acts like cancel and
        /// closes the dialog.
        /// </summary>
        void ul_OnImport()
        {
            if (importimages.Count > 0)
            {
                ul.mediapage.Visibility = Visibility.Collapsed;
                ul.importimagesgrid.Visibility = Visibility.Visible;
                Provider.Download(importimages);
            }
            else
            {
                ul_OnLogin(true);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Any exception from Provider.Login counts as a failed login.
        /// </summary>
        private void _loginthread(object obj)
        {     
            bool logingood=false;
            try
            {
                if (!Provider.RequiresPassword && password == "")
                {
                    logingood = Provider.Login(username, string.Empty);
                }
                else
                {
                    logingood = Provider.Login(username, password);
                }
            }
            catch (Exception)
            {
                logingood = false;
            }

            // The status text is queued to the UI thread before LoadAlbums, so "Downloading your
            // album list..." shows while the albums arrive.
            UpdateScreenDel updateScreen = new UpdateScreenDel(() =>
            {
                if (logingood)
                {
                    ul.lblstatus.Visibility = Visibility.Visible;
                    ul.lblstatus_info.Visibility = Visibility.Visible;
                    ul.lblstatus.Text = "Downloading your album list...";
                    ul.lblstatus.Visibility = Visibility.Visible;
                }
                else
                {
                    ul.lblstatus.Visibility = Visibility.Visible;
                    ul.lblstatus_info.Visibility = Visibility.Visible;
                    ul.lblstatus.Text = "Login Failed.";
                    ul.lblalbumname.Text = "";
                    ul.lblstatus_info.Text = "";
                    ul.lblstatus.Visibility = Visibility.Visible;
                    ul.btOk.Visibility = Visibility.Visible;
                }

                return;
            });
            try
            {
                ul.Dispatcher.BeginInvoke(DispatcherPriority.Render, updateScreen);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

            if (logingood )
            {
                // LoadAlbums runs on this worker thread; the albums come back through
                // provider_AlbumProgressChanged and Provider_AlbumProgressCompleted.
                LoadAlbums(Provider.Me);
            }
        }


        /// <summary>
        /// Does nothing unless the control is currently in workspace, so a second call makes no
        /// change. The provider is cancelled before its handlers are removed, and errors from
        /// Logout are ignored.
        /// </summary>
        public void Close()
        {
            if (workspace != null && workspace.Children.Contains(ul))
            {
                ul.OnLogin -= new UserLogin.LoginClicked(ul_OnLogin);
                ul.OnImport -= new UserLogin.ImportClicked(ul_OnImport);
                myalbums.Clear();
                myimages.Clear();
                importimages.Clear();
                if (_Albums.Count > 0)
                {
                    _Albums.Clear();
                }
                if (_Friends.Count > 0)
                {
                    _Friends.Clear();
                }
                if (_Images.Count > 0)
                {
                    _Images.Clear();
                }

                workspace.Children.Remove(ul);
                if (Provider != null)
                {
                    Provider.Cancel();
                    Provider.AlbumProgressChanged -= new webProvider.AlbumProgressChange(provider_AlbumProgressChanged);
                    Provider.AlbumProgressCompleted -= new webProvider.AlbumProgressComplete(Provider_AlbumProgressCompleted);
                    Provider.ImageProgressChanged -= new webProvider.ImageProgressChange(provider_ImageProgressChanged);
                    Provider.FriendsProgressChanged -=new webProvider.FriendsProgressChange (provider_FriendsProgressChanged);
                    Provider.DownloadProgressChanged -= new webProvider.downloadProgressChanged(provider_DownloadProgressChanged);
                    Provider.FriendsProgressCompleted -=new webProvider.FriendsProgressComplete(provider_FriendsProgressCompleted);
                    Provider.ImageProgressCompleted -=new webProvider.ImageProgressComplete(Provider_ImageProgressCompleted);
                    Provider.AnErrorWasEncountered -=new webProvider.anErrorWasEncountered(Provider_AnErrorWasEncountered);
                    Provider.DownloadComplete -= new webProvider.downloadComplete(Provider_DownloadComplete);
                    try
                    {
                        Provider.Logout();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// workspace must be set before this call, since the control is added to its Children. The
        /// files left in downloads from an earlier session are deleted; subfolders are not touched.
        /// The returned value is never set to true here.
        /// </summary>
        public bool Login()
        {
            bool supported = false;

            myimages.Clear();
            myalbums.Clear();
            importimages.Clear();


            workspace.Children.Add(ul);
            Grid.SetRow(ul, 0);
            Grid.SetColumn(ul, 0);
            

            if (Directory.Exists("downloads"))
            {
                string[] files = Directory.GetFiles("downloads\\", "*.*");
                for (int i = 0; i < files.Length; i++)
                {
                    File.Delete(files[i]);
                }
            }
            else
            {
                Directory.CreateDirectory("downloads");
            }
            ul.logingrid.Visibility = Visibility.Visible;
            ul.pleaseWait.Visibility = Visibility.Collapsed;
            ul.imagepanel.SelectOneOnly = false;
            
            return supported;
        }
        private delegate void UpdateScreenDel();

        /// <summary>
        /// Replaces each character that is not allowed in a file name with '_'; "a/b:c" gives
        /// "a_b_c", and null gives "".
        /// </summary>
        private static string ToFileName(string id)
        {
            if (id == null)
            {
                return "";
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = id.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Clears the old albums and images, then asks the provider for the user's albums; results
        /// arrive through the album progress events.
        /// </summary>
        private void LoadAlbums(userItem user)
        {
            if (_Albums.Count > 0)
            {
                _Albums.Clear();
            }
            if (_Images.Count > 0)
            {
                _Images.Clear();
            }
            Provider.getAlbums(user);

        }

        /// <summary>
        /// Clears the images of the previous album before asking for the new one; each image
        /// arrives through provider_ImageProgressChanged.
        /// </summary>
        private void LoadImages(albumItem album)
        {
            if (_Images.Count > 0)
            {
                _Images.Clear();
            }
            Provider.getImages(album);
        }

        /// <summary>
        /// Stops the two panels; unlike Close, it leaves the provider and the lists as they are.
        /// </summary>
        public void Shutdown()
        {
            ul.albumpanel.Stop();
            ul.imagepanel.Close();
        }


    }
}
