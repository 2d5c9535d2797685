namespace OpenGraph
{
    /// <summary>
    /// Constants used within the OpenGraph namespace.
    /// </summary>
    internal class Constants
    {
        #region Application related constants

        /// <summary>
        /// The app key, registered with Facebook for the WebAlbums application.
        /// </summary>
        internal const string ApiKey = "YOUR_APP_ID";

        /// <summary>
        /// The shared secret, registered with Facebook for the WebAlbums application.
        /// </summary>
        internal const string ApiSecret = "YOUR_APP_SECRET";

        #endregion

        /// <summary>
        /// Second app key pair, kept apart from ApiKey and ApiSecret. Nothing in this file shows
        /// which requests use it, so check the Graph code before changing or removing it.
        /// </summary>
        internal const string ApiWAGKey = "YOUR_SECOND_APP_ID";
        /// <summary>
        /// Pairs with ApiWAGKey. The key and secret must come from the same app registration, or
        /// requests signed with them will not match.
        /// </summary>
        internal const string ApiWAGSecret = "YOUR_SECOND_APP_SECRET";

        #region Url constants
        /// <summary>
        /// The base URL for the Facebook login REST API.
        /// </summary>
        internal const string LoginUrlBase = "https://api.facebook.com/method/auth.login";

        /// <summary>
        /// A formattable string of url parameters for the Facebook login.
        /// </summary>
        internal const string LoginUrlParams = "email={0}&password={1}&format=JSON&scope=user_photos,friends_photos,publish_stream&access_token={2}";

        /// <summary>
        /// Retreive Permissions
        /// </summary>
        internal const string UserPermissions = "https://graph.facebook.com/me/permissions?access_token={0}&scope=user_photos,friends_photos";

        /// <summary>
        /// Get the info for the current user.
        /// </summary>
        internal const string CurrentUserInfoUrl = "https://graph.facebook.com/me/?access_token={0}&fields=id,name,first_name,last_name";

        /// <summary>
        /// Get user information
        /// </summary>
        internal const string UserInfoUrl = "https://graph.facebook.com/{0}?fields=id,name,first_name,last_name";

        /// <summary>
        /// Url for logging in using oAuth
        /// </summary>
        internal const string AuthUrl = "https://api.facebook.com/method/facebook.auth.login?access_token=oauth_access_token&arg0=value0&arg1=value1";

        /// <summary>
        /// Url for logging out using oAuth
        /// </summary>
        internal const string LogoutUrl = "https://www.facebook.com/logout.php?&access_token={0}";
        
        /// <summary>
        /// Retreive Albums list for specified user
        /// </summary>
        internal const string AlbumUrl = "https://graph.facebook.com/{0}/albums?access_token={1}&fields=id,name,count,updated_time,cover_photo&locale={2}";

        /// <summary>
        /// Return the Album's thumbnail
        /// </summary>
        internal const string AlbumThumUrl = "https://graph.facebook.com/{0}?access_token={1}";

        /// <summary>
        /// Retreive list of photos in specified album
        /// </summary>
        internal const string PhotoUrl = "https://graph.facebook.com/{0}/photos?access_token={1}&limit=9999&fields=id,created_time,images";

        /// <summary>
        /// Retreive list of friends
        /// </summary>
        internal const string FriendsUrl = "https://graph.facebook.com/me/friends?access_token={0}";

        /// <summary>
        /// Profile Pictures
        /// </summary>
        internal const string ProfilePictureUrl = "https://graph.facebook.com/{0}/picture?type=large";

        #endregion

    } // end Constants
} // end namespace OpenGraph
