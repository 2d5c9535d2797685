using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WebFacebook
{
    /// <summary>
    /// Facebook provider. It keeps one Graph session from Login onward, and the loader threads use
    /// it to fill the shared caches (UserAlbums, _Friends, each album's _Images).
    /// </summary>
    public class WebFacebook : WebProviders.webProvider
    {
        private OpenGraph.Graph graph;

        /// <summary>
        /// Destructor
        /// </summary>
        ~WebFacebook()
        {
            // Finalizer only logs. It releases nothing and does not log out.
            log.Info("~WebFacebook()");
        } // end Destructor

        /// <summary>
        /// Is a Password required for this service
        /// </summary>
        public override bool RequiresPassword
        {
            get
            {
                return true;
            } // end get
        } // end RequiresPassword

        /// <summary>
        /// Get the Provider Name
        /// </summary>
        public override WebProviders.webProvider.ProviderTypes ProviderType
        {
            get
            {
                return ProviderTypes.Facebook;
            } // end get
        } // end ProviderType

        public override bool hasFriendApi
        {
            get
            {
                return true;
            }
        } // end hasFriendApi

        /// <summary>
        /// Login to WebAlbums using Facebook Account.
        /// </summary>
        /// <param name="UserName">User's login name.</param>
        /// <param name="Password">User's password.</param>
        /// <returns>Facebook Authentication Status as boolean.</returns>
        public override bool Login(string UserName, string Password)
        {
            // Both credentials are URL-encoded here because Graph places them into a query string.
            // Characters such as '&' or '+' in a password would otherwise split or alter the
            // parameters.
            graph = new OpenGraph.Graph(HttpUtility.UrlEncode(UserName), HttpUtility.UrlEncode(Password));
            Authenticated = graph.Login();
            if (Authenticated)
            {
                // Add Myself
                Me = new WebProviders.userItem();
                Me.ID = graph.User.id;
                Me.FirstName = graph.User.first_name;
                Me.LastName = graph.User.last_name;
                Me.ProfilePicturePath = graph.User.profile_picture;
                // Register my own album dictionary now. GetAlbumsThread indexes
                // UserAlbums[user.ID] directly, and a missing key throws, ending the whole album
                // load in the outer catch.
                this.UserAlbums.Add(this.Me.ID, new Dictionary<string, WebProviders.albumItem>());
            } // end if

            // The fault code is copied whenever Graph reports one, even after a successful login.
            // When it is null, the previous AuthFaultCode is left as it was.
            if (graph.AuthFaultCode != null)
                AuthFaultCode = graph.AuthFaultCode;
            return Authenticated;
        } // end Login

        /// <summary>
        /// Thread used to get all of my friends
        /// </summary>
        protected override void GetFriendsThread()
        {
            // Friends already loaded earlier are shown from cache, and no request is made.
            if (DisplayPreLoadedFriends())
                return;

            try
            {
                IList<OpenGraph.oUser> Friends = graph.getFriends();
                if (Friends != null && Friends.Count > 0)
                {
                    Dictionary<string, WebProviders.albumItem> albums;
                    foreach (OpenGraph.oUser friend in Friends)
                    {
                        // Checked for every friend, so a cancel stops the loop between items.
                        // Friends already added stay in _Friends.
                        if (thrGetFriends.IsCanceled == true)
                            return;

                        if (this.UserAlbums.TryGetValue(friend.id, out albums))
                            continue;

                        WebProviders.userItem user = new WebProviders.userItem();
                        user.ID = friend.id;
                        user.FirstName = friend.first_name;
                        user.LastName = friend.last_name;
                        user.ProfilePicturePath = friend.profile_picture;

                        // Add user to the Friends list
                        _Friends.Add(user);
                        // The guard keeps a second entry for the same ID from throwing
                        // ArgumentException out of Dictionary.Add.
                        if (!this.UserAlbums.ContainsKey(user.ID))
                            this.UserAlbums.Add(user.ID, new Dictionary<string, WebProviders.albumItem>());
                        InvokeFriendsProgressChanged(user);
                    } // end foreach
                } // end if

                // A cancel after the last friend still skips completion, so FriendsCompleted stays
                // false and a later call loads again.
                if (thrGetFriends.IsCanceled == true)
                    return;

                FriendsCompleted = true;
                InvokeFriendsProgressCompleted();
            }
            catch (Exception ex)
            {
                log.Error("Failed load Friends: " + ex.Message);
            } // end try-catch

        } // end GetFriendsThread

        /// <summary>
        /// Thread used to get all of the user's albums.
        /// </summary>
        /// <param name="user">Facebook User</param>
        protected override void GetAlbumsThread(WebProviders.userItem user)
        {
            // A locale change empties every cached album and image list for every user, because
            // album names come back in the request locale. This must run before
            // DisplayPreLoadedAlbums, or stale names would be shown from cache.
            if (graph.CurrentLocale != CurrentLocale && UserAlbums != null)
            {
                foreach (Dictionary<string, WebProviders.albumItem> albums in UserAlbums.Values)
                {
                    foreach (WebProviders.albumItem album in albums.Values)
                    {
                        album.Images.Clear();
                    }
                    albums.Clear();
                }
            }

            if (DisplayPreLoadedAlbums(user))
                return;

            try
            {
                // Set before getAlbums so the request and the comparison above both use
                // the new locale. On the next call the two match, and the cache is kept.
                graph.CurrentLocale = CurrentLocale;
                List<OpenGraph.oAlbum> fbAlbums = graph.getAlbums(user.ID);

                for (int i = 0; i < fbAlbums.Count; i++)
                {
                    if (thrGetAlbums.IsCanceled == true)
                        return;

                    try
                    {
                        // add the album item in the user's album list
                        AlbumItem album = new AlbumItem();
                        album.Title = fbAlbums[i].name;
                        album.ID = fbAlbums[i].id;
                        album.Count = fbAlbums[i].count;
                        album.Thumbnail = fbAlbums[i].CoverPhoto;
                        album.LastModified = fbAlbums[i].updated_time;
                        // Dictionary.Add throws on a duplicate album ID. The inner catch
                        // logs it and moves on to the next album.
                        UserAlbums[user.ID].Add(album.ID, album);
                        // Albums are cached for any user, but progress is raised only for
                        // the user currently shown.
                        if (CurrentUser.Equals(user))
                            InvokeAlbumProgressChanged(album);
                    }
                    catch (Exception ex1)
                    {
                        log.Error(ex1.Message);
                    } // end try-catch

                } // end for

                InvokeAlbumProgressCompleted();

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            } // end try-catch
        } // end GetAlbumsThread

        /// <summary>
        /// Thread used to get all of the user's images from a specified album.
        /// </summary>
        /// <param name="album">Album Item</param>
        protected override void GetImagesThread(WebProviders.albumItem album)
        {
            // An album already loaded is replayed from its cached _Images list, and no request is
            // made.
            if (DisplayPreLoadedImages(album))
                return;
            // A cancelled or failed load left part of the album: it is read again in full.
            album._Images.Clear();

            try
            {
                // Now give me all the photos
                List<OpenGraph.oPhoto> photos = graph.getImages(album.ID);
                log.DebugFormat("GetImagesThread: {0} images from {1} ", photos.Count, album.Title);
                foreach (OpenGraph.oPhoto photo in photos)
                {
                    if (thrGetImages.IsCanceled == true)
                        return;

                    try
                    {
                        ImageItem image = new ImageItem();
                        image.ID = photo.id;
                        image.Name = String.Empty;
                        image.Thumbnail = photo.ImageThumbnail;
                        image.Original = photo.ImageOriginal;

                        // Images are added one at a time, so a cancel leaves a partial list while
                        // isLoaded is still false; the next load clears it.
                        album._Images.Add(image);
                        InvokeImageProgressChanged(image);
                    }
                    catch { }
                } // end foreach

                // Set only after the loop finishes without a cancel, so a partly filled album is
                // fetched again the next time.
                album.isLoaded = true;
                InvokeImageProgressCompleted();

            }
            catch { }
        } // end GetImagesThread

        /// <summary>
        /// Logout Facebook
        /// </summary>
        public override void Logout()
        {
            try
            {
                log.Debug(ProviderType.ToString() + " Logout");
                if (graph != null)
                {
                    graph.logout();
                }
            }
            catch (Exception ex)
            {
                log.Error("Logout: " + ex.Message);
            } // end try-catch
            // Runs even when the Graph logout throws, so local state is still reset.
            base.Logout();
        } // end Logout
    } // end WebFacebook
} // end namespace WebFacebook
