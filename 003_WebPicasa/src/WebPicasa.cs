/*
 * Connects the shared web-provider framework to Picasa Web Albums through the GData client. Login
 * builds a PicasaService from the user's credentials and, on success, sets Me and an empty album
 * map; the album and image loaders then query the signed-in account's feeds with that same
 * service. They wrap each entry in AlbumItem or ImageItem and report it through progress events.
 * Both loaders first defer to preloaded data from the base class, check their thread's
 * cancellation before each entry and skip any entry that throws. A failed query raises one error
 * event. Logout drops the service before the base logout runs.
 */
using Amib.Threading;
using Google.GData.Client;
using Google.GData.Photos;
using Google.GData.Extensions;
using log4net;
using System;
using System.Collections.Generic;

namespace WebPicasa
{
    public class AlbumItem : WebProviders.albumItem
    {
        public AlbumItem() : base()
        {

        }

        /// <summary>
        /// Hands out the backing _Images list itself, so callers see images as GetImagesThread adds
        /// them.
        /// </summary>
        public override List<WebProviders.imageItem> Images
        {
            get
            {
                return _Images;
            }
        }
    }

    class ImageItem : WebProviders.imageItem
    {
        public ImageItem() : base()
        {
        }
    }

    public class WebPicasa : WebProviders.webProvider 
    {
        /// <summary>
        /// Set by Login and cleared by Login and Logout; the loaders call it directly, so they rely
        /// on a successful Login first.
        /// </summary>
        PicasaService pService;

        public override bool RequiresPassword
        {
            get { return true; }
        }

        public override ProviderTypes ProviderType
        {
            get { return ProviderTypes.Picasa; }
        }
        public override bool hasFriendApi
        {
            get { return false; }
        }

        public override bool Login(string UserName, string Password)
        {
            // Cleared first so a failing login does not leave the previous session's service in
            // place.
            pService = null;

            try
            {
                pService = new PicasaService("APPLICATION_NAME");
                Authenticated = false;
                this.UserName = UserName;
                this.Password = Password;
                pService.setUserCredentials(UserName, Password);
                // Only a non-null token counts as success; bad credentials throw
                // InvalidCredentialsException, which is caught below, while other exceptions leave
                // this method.
                string token = pService.QueryAuthenticationToken();
                if (token != null)
                {
                    Authenticated = true;
                }
                log.InfoFormat("Authrorized: {0}", Authenticated);
                if (Authenticated)
                {
                    Me = new WebProviders.userItem();
                    Me.ID = UserName;
                    Me.FirstName = UserName;
                    Me.LastName = "";
                    // This map is keyed by UserName and is the one GetAlbumsThread fills under
                    // user.ID.
                    UserAlbums.Add(UserName, new Dictionary<string, WebProviders.albumItem>());
                }
                return Authenticated;
            }
            catch (Google.GData.Client.InvalidCredentialsException ex)
            {
                log.Info(ProviderType + ": " + ex.Message);
                return false;
            }
        }

        protected override void GetFriendsThread()
        {
            // The provider has no friend API, so only friends already loaded are shown.
            DisplayPreLoadedFriends();
        }

        protected override void GetAlbumsThread(WebProviders.userItem user)
        {
            if (base.DisplayPreLoadedAlbums(user))
                return;

            // The feed is built from the signed-in UserName, not from user, so any user passed in
            // gets the signed-in account's albums.
            AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(UserName));

            try
            {
                PicasaFeed feed = (PicasaFeed)pService.Query(query);

                foreach (PicasaEntry entry in feed.Entries)
                {
                    // Returning here on cancellation skips InvokeAlbumProgressCompleted.
                    if (thrGetAlbums.IsCanceled)
                        return;

                    try
                    {
                        AlbumItem album = new AlbumItem();
                        AlbumAccessor ac = new AlbumAccessor(entry);
                        album.ID = ac.Id;
                        album.Title = ac.AlbumTitle;
                        
                        // An album with no thumbnail throws here, and the inner catch drops only
                        // that album.
                        album.Thumbnail = entry.Media.Thumbnails[0].Attributes["url"] as string;
                        album.Count = ac.NumPhotos.ToString();
                        album.LastModified = entry.Updated;
                        UserAlbums[user.ID].Add(album.ID, album);

                        // The album is stored even when the user is no longer current; only the
                        // progress event is withheld.
                        if (CurrentUser.Equals(user))
                            InvokeAlbumProgressChanged(album);
                    }
                    catch { }
                }

                InvokeAlbumProgressCompleted();
            }
            catch (Exception ex)
            {
                log.Error("WebPicasa.getAlbums(): " + ex.Message);
                InvokeAnErrorWasEncountered();
            }
        }

        protected override void GetImagesThread(WebProviders.albumItem album)
        {
            if (base.DisplayPreLoadedImages(album))
                return;
            // A cancelled or failed load left part of the album: it is read again in full.
            album._Images.Clear();

            try
            {
                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(UserName, album.ID));
                PicasaFeed feed = (PicasaFeed)pService.Query(query);

                foreach (PicasaEntry entry in feed.Entries)
                {
                    if (thrGetImages.IsCanceled)
                        return;

                    try
                    {
                        ImageItem imageItem = new ImageItem();
                        // With several thumbnails the last is used, with one the first; with none,
                        // index 0 throws and the entry is skipped.
                        if (entry.Media.Thumbnails.Count > 1)
                        {
                            imageItem.Thumbnail = entry.Media.Thumbnails[entry.Media.Thumbnails.Count - 1].Attributes["url"] as string;
                        }
                        else
                        {
                            imageItem.Thumbnail = entry.Media.Thumbnails[0].Attributes["url"] as string;
                        }

                        // Appends an imgmax=4096 parameter, so ".../a.jpg" becomes
                        // ".../a.jpg?imgmax=4096".
                        imageItem.Original = (entry.Media.Content.Attributes["url"] as string) + "?imgmax=4096";
                        imageItem.Name = entry.Title.Text;
                        // The ID is the title, so two photos with the same title share an ID.
                        imageItem.ID = entry.Title.Text;

                        album._Images.Add(imageItem);
                        InvokeImageProgressChanged(imageItem);
                    }
                    catch { }
                }

                // Reached only when the loop runs to the end without cancellation or a failed
                // query.
                album.isLoaded = true;
                InvokeImageProgressCompleted();
            }
            catch (Exception ex)
            {
                log.Error("WebPicasa.getImages(): " + ex.Message);
                InvokeAnErrorWasEncountered();
            }
        }

        public override void Logout()
        {
            try
            {
                log.Debug(ProviderType + " Logout Started");

                pService = null;
            }
            catch (Exception ex) { log.Error("Logout: " + ex.Message); }
            // Runs even when the logging above throws, since that exception is caught.
            base.Logout();
        }
    }
}
