/*
 * Adapts the SmugMug API client to the webProvider base. Login opens a SmugMug session, and the
 * album and image thread methods turn sAlbum and sImage records into AlbumItem and ImageItem
 * objects, store them on the provider and report each one through progress events. Login has to
 * succeed first, since those methods use the client it creates without checking for null. Friend
 * lists come only from preloaded data. Logout closes the SmugMug session and then hands over to
 * the base Logout.
 */
using System;
using System.Collections.Generic;
using WebProviders;
using SmugMug;
using System.Web;

namespace WebSmugmug
{
    /// <summary>
    /// "Official" API Doc    http://wiki.smugmug.net/display/API/Overview
    /// </summary>
    public class WebSmugmug : webProvider
    {
        /// <summary>
        /// Created by each Login and set to null by Logout.
        /// </summary>
        private SmugMug.SmugMug mug;
        /// <summary>
        /// An empty password is accepted and leads to an anonymous session.
        /// </summary>
        public override bool RequiresPassword { get { return false; } }
        public override webProvider.ProviderTypes ProviderType { get { return webProvider.ProviderTypes.SmugMug; } }
        public override bool hasFriendApi { get { return false; } }

        #region Webprovider Methods
        /// <summary>
        /// Returns the result of Authorize. On failure, the client's error code is copied into
        /// AuthFaultCode.
        /// </summary>
        public override bool Login(string UserName, string Password)
        {
            this.UserName = UserName;
            this.Password = Password;

            // Anonymous sessions pass the name unencoded. Password sessions URL-encode both values
            // because SmugMug.Authorize places them straight into the request URL.
            if (string.IsNullOrEmpty(Password))
            {
                log.Debug(ProviderType.ToString() + ": Anonymous Session Started");
                mug = new SmugMug.SmugMug(UserName);
            }
            else
            {
                log.Debug(ProviderType.ToString() + ": Authenticated Session Started");
                mug = new SmugMug.SmugMug(HttpUtility.UrlEncode(UserName), HttpUtility.UrlEncode(Password));
            }

            log.Debug(ProviderType.ToString() + ": Authorizing credentials");
            Authenticated = mug.Authorize();
            log.InfoFormat("Authrorized: {0}", Authenticated);

            if (Authenticated)
            {
                //get user Info
                Me = new userItem();
                // Only the user name is known, so it fills both ID and FirstName.
                Me.ID = UserName;
                Me.FirstName = UserName;
                Me.LastName = "";

                //create an album dictionary for each user
                UserAlbums.Add(UserName, new Dictionary<string, WebProviders.albumItem>());
            }
            else
            {
                AuthFaultCode = mug.AuthFaultCode;
            }
            return Authenticated;
        }

        protected override void GetFriendsThread()
        {
            // Without preloaded friends the call throws, in line with hasFriendApi being false.
            if (DisplayPreLoadedFriends()) return;
            throw new NotSupportedException();
        }


        protected override void GetAlbumsThread(userItem user)
        {
            if (DisplayPreLoadedAlbums(user)) return;

            // An error reply from getAlbums arrives as an empty list, so the loop adds nothing and
            // completion is still reported.
            List<sAlbum> albums = mug.getAlbums();

            if (albums == null)
            {
                InvokeAnErrorWasEncountered();
            }
            else
            {
                foreach (sAlbum album in albums)
                {
                    // A cancel returns at once, so InvokeAlbumProgressCompleted is not raised.
                    if (thrGetAlbums.IsCanceled) return;
                    try
                    {
                        AlbumItem smugmugAlbum = new AlbumItem();
                        smugmugAlbum.ID = album.ID;
                        smugmugAlbum.KEY = album.KEY;
                        smugmugAlbum.LastModified = album.LastUpdated;
                        smugmugAlbum.Title = album.Title;
                        smugmugAlbum.Thumbnail = album.Thumbnail;
                        smugmugAlbum.Count = album.ImageCount;
                        // Stored by album ID in the dictionary Login created for this user. A
                        // failure here, such as a repeated ID, is swallowed below and that album
                        // is skipped.
                        UserAlbums[user.ID].Add(smugmugAlbum.ID, smugmugAlbum);

                        //don't count images of other Users and don't report then as they are added to the circle
                        if (CurrentUser.Equals(user))
                            InvokeAlbumProgressChanged(smugmugAlbum);
                    }
                    catch { } //swallow silently, keep looking for more albums...
                }
                InvokeAlbumProgressCompleted();
            }
        }

        protected override void GetImagesThread(albumItem album)
        {
            if (DisplayPreLoadedImages(album)) return;
            // A cancelled or failed load left part of the album: it is read again in full.
            album._Images.Clear();
            
            try
            {
                log.Debug(ProviderType.ToString() + ": getImages Started");
                
                // Exceptions from getImages, such as an unparsable date, are caught by the outer
                // handler and reported as an error.
                List<sImage> images = mug.getImages(album.ID, album.KEY);
                
                log.Debug(ProviderType.ToString() + ": getImages Returned (" + (images == null ? "null" : images.Count + "") + ")");

                if (images == null)
                {
                    InvokeAnErrorWasEncountered();
                    return;
                }
                
                foreach (sImage image in images)
                {
                    // Returning here skips setting isLoaded, so the album still counts as not
                    // loaded.
                    if (thrGetImages.IsCanceled) return;
                    try
                    {
                        ImageItem smugmugImage = new ImageItem();
                        smugmugImage.ID = image.ID;
                        smugmugImage.Thumbnail = image.TinyURL;
                        smugmugImage.Original = image.OriginalURL;
                        smugmugImage.Name = image.FileName;
                        album._Images.Add(smugmugImage);
                        InvokeImageProgressChanged(smugmugImage);
                    }
                    catch { } //swallow silently, keep looking for more images...
                }
                // Set once the loop finishes, even if the inner catch skipped some images.
                album.isLoaded = true;
                InvokeImageProgressCompleted();
            }
            catch (Exception ex)
            {
                log.Error("WebSmugmug.getImages(): " + ex.Message);
                InvokeAnErrorWasEncountered();
            }
        }
        #endregion
        #region LogOut
        /// <summary>
        /// The result of mug.logout is not checked, and base.Logout runs even if this block throws.
        /// </summary>
        public override void Logout()
        {
            try
            {

                log.Debug(ProviderType.ToString() + " Logout Started");
                if (mug != null)
                    mug.logout();
                mug = null;
            }
            catch (Exception e)
            {
                log.Error("Logout: " + e.Message);
            }
            base.Logout();
        }
        #endregion

    }
}
