/*
 * Base class for photo-service providers that runs friend, album, image and download fetches as
 * work items on its own SmartThreadPool and reports results through events. Callers use
 * getFriends, getAlbums, getImages and Download. Each of these cancels the previous item of the
 * same kind, then queues a new one and keeps its handle in a thrGetX field. Subclasses implement
 * the fetch methods and report progress through the Invoke helpers, which drop events once that
 * handle is cancelled; they may also replay cached data with the DisplayPreLoaded methods. Logout
 * cancels all tracked items, empties the caches and queues deletion of downloaded files.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Amib.Threading;
using Amib.Threading.Internal;

namespace WebProviders
{
    public abstract class webProvider : System.ComponentModel.INotifyPropertyChanged
    {
        #region Properies
        #region Declerations

        /// <summary>
        /// One logger is shared by every provider subclass. It is named after webProvider rather
        /// than the concrete type, because GetCurrentMethod runs in this class's static
        /// initializer.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Album cache. The outer key is a user's ID, since DisplayPreLoadedAlbums indexes it with
        /// user.ID. The inner dictionary maps a string key chosen by subclasses to the album.
        /// Logout empties both levels and each album's image list.
        /// </summary>
        protected Dictionary<string, Dictionary<string, albumItem>> UserAlbums = new Dictionary<string, Dictionary<string, albumItem>>();

        /// <summary>
        /// Credentials kept for subclasses; Logout sets both to empty strings.
        /// </summary>
        protected string UserName;
        protected string Password;

        /// <summary>
        /// Runs every fetch, download and file-deletion work item of this provider instance.
        /// </summary>
        protected SmartThreadPool localThreadPool = new SmartThreadPool();
        /// <summary>
        /// Handle of the latest friends work item. InvokeFriendsProgressChanged and
        /// DisplayPreLoadedFriends read it to stop reporting after cancellation, so it must be set
        /// before they run.
        /// </summary>
        protected IWorkItemResult thrGetFriends = null;
        protected IWorkItemResult thrGetAlbums = null;
        protected IWorkItemResult thrGetImages = null;
        protected IWorkItemResult thrDownloadImages = null;
        /// <summary>
        /// Friends gathered by subclasses; DisplayPreLoadedFriends replays them when
        /// FriendsCompleted is true.
        /// </summary>
        protected List<userItem> _Friends = new List<userItem>();
        /// <summary>
        /// Backing field of CurrentLocale, starting at "en_US".
        /// </summary>
        protected string m_strLocale = "en_US";

        /// <summary>
        /// Held while a work item is queued and its handle stored: the workers read their handle
        /// (thrGetX.IsCanceled), so each one waits for it before it starts.
        /// </summary>
        private readonly object queueLock = new object();
        private void HandleStored() { lock (queueLock) { } }

        public enum ProviderTypes
        {
            SmugMug,
            LifePics,
            Picasa,
            Facebook,
            Walgreens,
            FileSystem,
            Kodak
        }

        public delegate void FriendsProgressChange(userItem user);
        public event FriendsProgressChange FriendsProgressChanged;
        protected void InvokeFriendsProgressChanged(userItem user)
        {
            try
            {
                // thrGetFriends is read directly, so this works only after getFriends has stored a
                // handle. A null handle throws a NullReferenceException, which the catch below
                // logs. Once the item is cancelled, events are dropped without a log entry.
                if (FriendsProgressChanged != null && !thrGetFriends.IsCanceled)
                {
                    FriendsProgressChanged(user);
                    log.DebugFormat("Friend Added: {0}", user.FullName);
                }
            }
            catch (Exception ex)
            {
                log.Error("FriendProgressChanged: " + ex.Message);
            }
        }

        public delegate void FriendsProgressComplete();
        public event FriendsProgressComplete FriendsProgressCompleted;
        protected void InvokeFriendsProgressCompleted()
        {
            try
            {
                // Unlike the progress helper, this ignores cancellation and swallows any handler
                // exception without logging it.
                if (FriendsProgressCompleted != null)
                {
                    FriendsProgressCompleted();
                }
            }
            catch
            {
            }
        }

        public delegate void AlbumProgressChange(albumItem album);
        public event AlbumProgressChange AlbumProgressChanged;
        protected void InvokeAlbumProgressChanged(albumItem album)
        {
            try
            {
                // Same pattern as for friends: thrGetAlbums must be set, and nothing is raised
                // once it is cancelled.
                if (AlbumProgressChanged != null && !thrGetAlbums.IsCanceled)
                {
                    AlbumProgressChanged(album);
                    log.DebugFormat("Album Added: {0}", album.Title);
                }
            }
            catch (Exception ex)
            {
                log.Error("AlbumProgressChanged: " + ex.Message);
            }
        }

        public delegate void AlbumProgressComplete();
        public event AlbumProgressComplete AlbumProgressCompleted;
        protected void InvokeAlbumProgressCompleted()
        {
            try
            {
                if (AlbumProgressCompleted != null)
                {
                    AlbumProgressCompleted();
                }
            }
            catch
            {
            }
        }

        public delegate void ImageProgressChange(imageItem image);
        public event ImageProgressChange ImageProgressChanged;
        protected void InvokeImageProgressChanged(imageItem image)
        {
            try
            {
                // thrGetImages must be set; a cancelled image fetch raises nothing more.
                if (ImageProgressChanged != null && !thrGetImages.IsCanceled)
                {
                    ImageProgressChanged(image);
                    log.DebugFormat("Image Added: {0}", image.Name);
                }
            }
            catch (Exception ex)
            {
                log.Error("ImageProgressChanged: " + ex.Message);
            }
        }

        public delegate void ImageProgressComplete();
        public event ImageProgressComplete ImageProgressCompleted;
        protected void InvokeImageProgressCompleted()
        {
            try
            {
                if (ImageProgressCompleted != null)
                {
                    ImageProgressCompleted();
                }
            }
            catch
            {
            }
        }

        public delegate void downloadProgressChanged(FileInfo fullRes, int current, int Total);
        public event downloadProgressChanged DownloadProgressChanged;
        protected void InvokeDownloadProgressChanged(FileInfo fullRes, int current, int Total)
        {
            try
            {
                if (DownloadProgressChanged != null && !thrDownloadImages.IsCanceled)
                {
                    // Handlers receive Total minus one, while the log shows Total. With 5 images,
                    // the third reports (file, 3, 4) to handlers and "3 of 5" in the log.
                    DownloadProgressChanged(fullRes, current, Total - 1);
                    log.DebugFormat("DownloadProgressChanged: {0} of {1} => {2}", current, Total, fullRes.Name);
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadProgressChanged: " + ex.Message);
            }
        }

        public delegate void downloadComplete();
        public event downloadComplete DownloadComplete;
        protected void InvokeDownloadComplete()
        {
            try
            {
                // Raised even when the download item was cancelled, since this helper does not
                // check thrDownloadImages.
                if (DownloadComplete != null)
                {
                    DownloadComplete();
                    log.Debug("DownloadComplete");
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadComplete: " + ex.Message);
            }
        }

        public delegate void anErrorWasEncountered();
        public event anErrorWasEncountered AnErrorWasEncountered;
        protected void InvokeAnErrorWasEncountered()
        {
            try
            {
                // Nothing in this class calls this helper; only subclasses can raise the event.
                if (AnErrorWasEncountered != null)
                {
                    AnErrorWasEncountered();
                    log.Debug("AnErrorWasEncountered");
                }
            }
            catch (Exception ex)
            {
                log.Error("AnErrorWasEncountered: " + ex.Message);
            }
        }
        #endregion

        #region User Properties
        /// <summary>
        /// Logout resets it to null; this class never sets any other value.
        /// </summary>
        public int? AuthFaultCode { get; protected set; }

        /// <summary>
        /// getAlbums sets this to its argument before replacing a null argument with Me. So
        /// CurrentUser can be null while albums are being fetched for Me.
        /// </summary>
        public userItem CurrentUser { get; set; }

        public userItem Me { get; set; }

        bool _AlbumListCompleted = false;
        protected bool AlbumListCompleted
        {
            get { return _AlbumListCompleted; }
            set { _AlbumListCompleted = value; }
        }

        bool _Authenticated = false;
        /// <summary>
        /// Plain flag: Logout resets it, and setting it raises no PropertyChanged.
        /// </summary>
        public bool Authenticated
        {
            get { return _Authenticated; }
            set { _Authenticated = value; }
        }

        public string CurrentLocale
        {
            get { return m_strLocale; }
            set { m_strLocale = value; }
        }

        bool _FriendsCompleted = false;
        /// <summary>
        /// Gates DisplayPreLoadedFriends. Logout resets it, so no cached list is replayed after a
        /// logout.
        /// </summary>
        protected bool FriendsCompleted
        {
            get { return _FriendsCompleted; }
            set { _FriendsCompleted = value; }
        }
        #endregion
        #endregion

        #region Common Methods

        #region Methods to be implemented by webProviders
        /// <summary>
        /// Determines whether the provider Offers a Friend API.
        /// </summary>
        public abstract bool hasFriendApi
        {
            get;
        }
        /// <summary>
        /// Distinguishes which Webprovider is currently Selected
        /// </summary>
        public abstract ProviderTypes ProviderType
        {
            get;
        }
        /// <summary>
        /// Returns True, when this service needs a password
        /// </summary>
        public abstract bool RequiresPassword
        {
            get;
        }
        /// <summary>
        /// Login to the service 
        /// </summary>
        public abstract bool Login(string UserName, string Password);
        /// <summary>
        /// Get All Albums for the user passed in to the user parameter
        /// </summary>
        protected abstract void GetAlbumsThread(userItem user);
        /// <summary>
        /// Get All Images for the Album Passed in to the album parameter
        /// </summary>
        protected abstract void GetImagesThread(albumItem album);
        /// <summary>
        /// Get All Users available
        /// </summary>
        protected abstract void GetFriendsThread();
        #endregion

        #region Dont Touch These
        /// <summary>
        /// Results arrive through FriendsProgressChanged and FriendsProgressCompleted, raised from
        /// the pool thread rather than the caller's.
        /// </summary>
        public void getFriends()
        {
            //Cancel the thread, if a search was in progress
            if (thrGetFriends != null && !thrGetFriends.IsCompleted)
            {
                // The old item's events stop because the Invoke helpers check IsCanceled on its
                // handle; the DisplayPreLoaded loops poll it as well.
                thrGetFriends.Cancel();
            }

            // The lock is held while the item is queued and its handle stored. The worker's
            // HandleStored call blocks on the same lock, so it never reads thrGetFriends before
            // that field points to its own item. Without this, a fast worker could see the
            // previous, cancelled handle and drop all its events.
            lock (queueLock)
                thrGetFriends = localThreadPool.QueueWorkItem(new Amib.Threading.Action(delegate { HandleStored(); GetFriendsThread(); }));
        }

        public void getAlbums(userItem user)
        {
            CurrentUser = user;

            //Cancel the thread, if a search was in progress
            if (thrGetAlbums != null && !thrGetAlbums.IsCompleted)
            {
                thrGetAlbums.Cancel();
            }

            if (user == null)
            {
                user = Me;
            }

            // Same queue-and-store pattern. The possibly replaced user, not CurrentUser, is passed
            // to GetAlbumsThread.
            lock (queueLock)
                thrGetAlbums = localThreadPool.QueueWorkItem<userItem>(new System.Action<userItem>(u => { HandleStored(); GetAlbumsThread(u); }), user);
        }

        public void getImages(albumItem album)
        {
            //Cancel the thread, if a search was in progress
            if (thrGetImages != null && !thrGetImages.IsCompleted)
            {
                thrGetImages.Cancel();
            }

            lock (queueLock)
                thrGetImages = localThreadPool.QueueWorkItem<albumItem>(new System.Action<albumItem>(a => { HandleStored(); GetImagesThread(a); }), album);
        }

        /// <summary>
        /// Cancels all four kinds of tracked work. The file-deletion item queued by Logout has no
        /// stored handle, so it is not affected.
        /// </summary>
        public void Cancel()
        {
            //Cancel the thread, if a search was in progress
            if (thrGetFriends != null && !thrGetFriends.IsCompleted)
            {
                thrGetFriends.Cancel();
            }

            if (thrGetAlbums != null && !thrGetAlbums.IsCompleted)
            {
                thrGetAlbums.Cancel();
            }

            if (thrGetImages != null && !thrGetImages.IsCompleted)
            {
                thrGetImages.Cancel();
            }

            if (thrDownloadImages != null && !thrDownloadImages.IsCompleted)
            {
                thrDownloadImages.Cancel();
            }
        }

        /// <summary>
        /// Virtual so subclasses can add cleanup. Login state is reset and running work cancelled
        /// before the caches are emptied. CurrentUser and CurrentLocale keep their values.
        /// </summary>
        public virtual void Logout()
        {
            Authenticated = false;
            UserName = string.Empty;
            Password = string.Empty;
            Me = null;
            AuthFaultCode = null;
            FriendsCompleted = false;

            if (thrGetFriends != null && !thrGetFriends.IsCompleted)
            {
                thrGetFriends.Cancel();
            }

            if (thrGetAlbums != null && !thrGetAlbums.IsCompleted)
            {
                thrGetAlbums.Cancel();
            }

            if (thrGetImages != null && !thrGetImages.IsCompleted)
            {
                thrGetImages.Cancel();
            }

            if (thrDownloadImages != null && !thrDownloadImages.IsCompleted)
            {
                thrDownloadImages.Cancel();
            }

            #region Clear Collections
            if (UserAlbums != null)
            {
                foreach (Dictionary<string, albumItem> albums in UserAlbums.Values)
                {
                    foreach (albumItem album in albums.Values)
                    {
                        // Images are cleared before each album's dictionary, so album objects
                        // still held by callers lose their image lists too.
                        album.Images.Clear();
                    }

                    albums.Clear();
                }

                UserAlbums.Clear();
            }

            if (_Friends != null)
            {
                _Friends.Clear();
            }

            // Temporary downloads are removed on the pool, not the caller's thread. The handle is
            // discarded, so Cancel cannot stop this item.
            localThreadPool.QueueWorkItem(new Amib.Threading.Action(DeleteFiles));
            #endregion
        }

        public void Download(List<imageItem> images)
        {
            //Cancel a download in progress, if one exists
            if (thrDownloadImages != null && !thrDownloadImages.IsCompleted)
            {
                thrDownloadImages.Cancel();
            }

            lock (queueLock)
                thrDownloadImages = localThreadPool.QueueWorkItem<List<imageItem>>(new System.Action<List<imageItem>>(i => { HandleStored(); DownloadImageThread(i); }), images);
        }

        /// <summary>
        /// Used when it hasn't been long enough to rebuild the friends list.
        /// Just use the one that is in memory
        /// </summary>
        protected bool DisplayPreLoadedFriends()
        {
            // A replay happens only after a full friends list was marked complete. A false result
            // tells the subclass to fetch from the service instead.
            if (FriendsCompleted)
            {
                for (int i = 0; i < _Friends.Count; i++)
                {
                    // On cancellation this returns true, the same as a full replay, but
                    // FriendsProgressCompleted is not raised.
                    if (thrGetFriends.IsCanceled)
                        return true;

                    InvokeFriendsProgressChanged(_Friends[i]);
                }

                InvokeFriendsProgressCompleted();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Used when it hasn't been long enough to rebuild the album list.
        /// Just use the one that is in memory
        /// </summary>
        protected bool DisplayPreLoadedAlbums(userItem user)
        {
            // user.ID must already be a key in UserAlbums, or the indexer throws
            // KeyNotFoundException. An empty inner dictionary counts as not cached.
            if (UserAlbums[user.ID].Values.Count > 0)
            {
                foreach (albumItem a in UserAlbums[user.ID].Values)
                {
                    if (thrGetAlbums.IsCanceled)
                        return true;

                    InvokeAlbumProgressChanged(a);
                }

                InvokeAlbumProgressCompleted();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used when it hasn't been long enough to rebuild the images list.
        /// Just use the one that is in memory
        /// </summary>
        protected bool DisplayPreLoadedImages(albumItem album)
        {
            // The cache test is the album's own isLoaded flag, not its image count. So a loaded
            // album with no images replays as empty and still raises completed.
            if (album.isLoaded)
            {
                for (int i = 0; i < album.Images.Count; i++)
                {
                    if (thrGetImages.IsCanceled)
                        return true;

                    InvokeImageProgressChanged(album.Images[i]);
                }

                InvokeImageProgressCompleted();
                return true;
            }

            return false;
        }

        private void DownloadImageThread(List<imageItem> images)
        {
            log.Info(ProviderType.ToString() + ": Download Started");

            // The list is copied when the worker starts, so later changes to the caller's list do
            // not affect this loop.
            imageItem[] downloadImages = new imageItem[images.Count];
            images.CopyTo(downloadImages);

            int count = 1;
            log.InfoFormat("Downloading: {0} images", downloadImages.Length);
            // The loop never checks thrDownloadImages, so a cancelled download keeps fetching;
            // only its progress events are suppressed.
            foreach (imageItem image in downloadImages)
            {
                try
                {
                    // The name falls back to ID when it is null or empty, and ".png" is always
                    // appended.
                    string Filename = (string.IsNullOrEmpty(image.Name) ? image.ID : image.Name) + ".png";
                    string SaveToPath = Helpers.getFileName(Filename, "-");
                    byte[] data = Helpers.GetBytesFromUrl(image.Original, 1);

                    // A null result skips the image without raising any event.
                    if (data == null)
                        continue;

                    FileInfo fullRes = Helpers.WriteBytesToFile(SaveToPath, data);

                    // A file that is not on disk after writing is skipped without an event or an
                    // error.
                    if (!fullRes.Exists)
                        continue;

                    image.FullResImage = fullRes;
                    InvokeDownloadProgressChanged(fullRes, count, downloadImages.Length);
                }
                catch (Exception ex)
                {
                    log.Error("Download Failed: " + ex.Message);
                }
                finally
                {
                    // count advances for every image, including skipped or failed ones, so
                    // progress numbers can jump. For example, if image 2 fails, image 3 still
                    // reports 3.
                    count++;
                }
            }

            // DownloadComplete follows every run, including runs with failures or after
            // cancellation.
            InvokeDownloadComplete();
        }
        #endregion

        /// <summary>
        /// Queued by Logout. It pauses 500 ms, then deletes every file directly in
        /// Helpers.Downloads, logging each file it cannot remove and carrying on.
        /// </summary>
        private void DeleteFiles()
        {
            log.Debug("Deleting Temporary Provider Files");
            System.Threading.Thread.Sleep(500);
            foreach (FileInfo f in Helpers.Downloads.GetFiles())
            {
                try
                {
                    f.Delete();
                }
                catch
                {
                    log.WarnFormat("Unable to delete {0}", f.FullName);
                }
            }
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; none of the properties in this class call it.
        /// </summary>
        protected void PropChanged(string name)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
