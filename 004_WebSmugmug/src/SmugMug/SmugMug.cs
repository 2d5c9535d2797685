/*
 * Talks to the SmugMug JSON API by HTTP GET. Authorize opens a session, either anonymously or with
 * email and password, and stores the session id that getAlbums, getImages and logout then send.
 * Each call builds a query-string URL on the configurable secure base address, fetches it through
 * Helpers.HttpGet, parses the reply with Json.NET and checks its "stat" field before reading data.
 * Error replies are logged and their numeric code is kept in AuthFaultCode. Album and image rows
 * are copied into the plain sAlbum and sImage records, which callers map to their own types.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Collections.Generic;
using System.Configuration;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebProviders;


namespace SmugMug
{
    /// <summary>
    /// One album as read by getAlbums: ImageCount stays the API's text, and Thumbnail is a URL
    /// built locally rather than read from the reply.
    /// </summary>
    public class sAlbum
    {
        public string ID { get; set; }
        public string KEY { get; set; }
        public string ImageCount { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Parsed from the reply, or set to the current time when that parsing fails.
        /// </summary>
        public DateTime LastUpdated { get; set; }
        public string Thumbnail { get; set; }
    }
    
    /// <summary>
    /// One image as read by getImages: OriginalURL holds the largest URL the reply offers, which is
    /// not always its OriginalURL field.
    /// </summary>
    public class sImage
    {
        public string ID { get; set; }
        public string KEY { get; set; }
        public string FileName { get; set; }
        public DateTime LastUpdated { get; set; }
        public string FileSize { get; set; }
        public string TinyURL { get; set; }
        public string OriginalURL { get; set; }
    }

    public class SmugMug
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string _apiKey = "YOUR_API_KEY";
        private const string _BaseUrl = "http://api.smugmug.com/services/api/json/1.2.2/";
        // Both addresses can be pointed elsewhere in the program's config file (appSettings).
        private static string _BaseUrlSecure { get { return ConfigurationManager.AppSettings["SmugMugBaseUrl"] ?? "https://api.smugmug.com/services/api/json/1.2.2/"; } }
        /// <summary>
        /// getAlbums fills the four slots in order: the decoded nickname goes into the host name,
        /// the album id and key go into the query, and a fresh random number goes into rand.
        /// </summary>
        private static string _AlbumThumbnailUrl { get { return ConfigurationManager.AppSettings["SmugMugAlbumThumbnailUrl"] ?? "http://{0}.smugmug.com/photos/random.mg?AlbumID={1}&Size=Thumb&AlbumKey={2}&rand={3}"; } }

        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        /// <summary>
        /// Empty until Authorize succeeds, and empty again after a successful logout. Every data
        /// request sends it as SessionID.
        /// </summary>
        private string _SessionID = string.Empty;
        /// <summary>
        /// Set by the constructor: true for the name-only constructor. It makes Authorize use the
        /// anonymous login method and leaves NickName off album and image queries.
        /// </summary>
        private bool _isLoginAnonymous = false;
        /// <summary>
        /// Null until a reply reports an error. It then holds that reply's code, and no later
        /// successful call clears it.
        /// </summary>
        private int? _AuthFaultCode;

        /// <summary>
        /// Name-only session, so Authorize uses smugmug.login.anonymously.
        /// </summary>
        internal SmugMug(string userName)
        {
            _UserName = userName;
            _isLoginAnonymous = true;
        }

        /// <summary>
        /// Password session. Both values are put into URLs exactly as given, so the caller
        /// URL-encodes them, as WebSmugmug.Login does.
        /// </summary>
        internal SmugMug(string userName, string password)
        {
            _UserName = userName;
            _Password = password;
            _isLoginAnonymous = false;
        }

        internal int? AuthFaultCode { get { return _AuthFaultCode; } private set { _AuthFaultCode = value; } }

        //Methods from http://wiki.smugmug.net/display/API/API+Methods+By+Functional+Group
        //Login and Auth methods
        //http://wiki.smugmug.net/display/API/smugmug.login.anonymously
        //http://wiki.smugmug.net/display/API/smugmug.login.withPassword
        //http://wiki.smugmug.net/display/API/smugmug.logout
        internal bool Authorize()
        {
            // Returns true only when the reply parses, has "stat" equal to "ok" and contains
            // Login.Session.id. An empty reply, an error reply, or any exception raised while
            // fetching or parsing yields false, after the failure is logged.
            try
            {
                string url;

                //Login a User
                if (!_isLoginAnonymous)
                {
                    // The method parameter picks the password login, and the credentials are sent
                    // in the query string of the secure base URL.
                    url = _BaseUrlSecure + "?APIKey=" + _apiKey + "&EmailAddress=" + _UserName + "&Password=" + _Password + "&method=smugmug.login.withPassword";
                }
                else
                {
                    url = _BaseUrlSecure + "?APIKey=" + _apiKey + "&EmailAddress=" + _UserName + "&method=smugmug.login.anonymously";
                }

                var @out = Helpers.HttpGet(url, 1);

                if (!string.IsNullOrEmpty(@out))
                {
                    using (var sr = new StringReader(@out))
                    using (var reader = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        var o = (JToken)serializer.Deserialize(reader);

                        // A reply that parses to a token without children skips both branches and
                        // ends in the final return false.
                        if (o.HasValues)
                        {
                            //check for errors in the returned query 
                            if (o["stat"].ToString() != "ok")
                            {
                                var error_code = o["code"].ToString();
                                var error_description = o["message"].ToString();
                                var method = o["method"].ToString();
                                // Convert.ToInt16 throws on a non-numeric code. Here the
                                // surrounding catch turns that into a false result.
                                AuthFaultCode = Convert.ToInt16(error_code);
                                log.ErrorFormat("error_code: {0}, error_message: {1}, method: {2}", error_code, error_description, method);
                                return false;
                            }

                            // Login and Session are parsed again from their text form to reach
                            // Session.id. A missing node throws and is caught below.
                            var Login = JObject.Parse(o["Login"].ToString());
                            var Session = JObject.Parse(Login["Session"].ToString());
                            _SessionID = Session["id"].ToString();

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Unable to Authenticate: {0}", ex.Message);
            }
            return false;
        }

        //album methods
        //http://wiki.smugmug.net/display/API/smugmug.albums.get
        internal List<sAlbum> getAlbums()
        {
            // Error replies and empty replies both give an empty list, not null. There is no try
            // block here, so exceptions from fetching or parsing reach the caller.
            var list = new List<sAlbum>();

            string url;
            // NickName is added only for password sessions, and both forms request Heavy=1 album
            // details.
            if (!_isLoginAnonymous)
                url = _BaseUrlSecure+"?SessionID=" + _SessionID + "&method=smugmug.albums.get&Heavy=1&NickName=" + _UserName;
            else
                url = _BaseUrlSecure+"?SessionID=" + _SessionID + "&method=smugmug.albums.get&Heavy=1";
            var @out = Helpers.HttpGet(url, 1);
            if (!string.IsNullOrEmpty(@out))
            {
                using (var sr = new StringReader(@out))
                using (var reader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    var o = (JToken)serializer.Deserialize(reader);

                    if (o.HasValues)
                    {
                        //check for errors in the returned query 
                        if (o["stat"].ToString() != "ok")
                        {
                            var error_code = o["code"].ToString();
                            var error_message = o["message"].ToString();
                            var method = string.Empty;
                            if (o["method"] != null)
                                method = o["method"].ToString();
                            // Kept so callers can read the failure code. The returned list stays
                            // empty.
                            AuthFaultCode = Convert.ToInt16(error_code);
                            log.ErrorFormat("error_code: {0}, error_message: {1}, method: {2}", error_code, error_message, method);
                        }
                        else
                        {
                            var Albums = o["Albums"];

                            if (Albums.HasValues)
                            {
                                foreach (var item in Albums)
                                {
                                    var album = new sAlbum();
                                    album.ID = item["id"].ToString();
                                    album.KEY = item["Key"].ToString();
                                    album.Title = item["Title"].ToString();
                                    album.ImageCount = item["ImageCount"].ToString();
                                    // UrlDecode undoes the encoding WebSmugmug.Login applies to
                                    // password-session names, so the plain nickname goes into the
                                    // host name. A new Random per album gives each thumbnail URL
                                    // its own rand value.
                                    album.Thumbnail = string.Format(_AlbumThumbnailUrl, HttpUtility.UrlDecode(_UserName), album.ID, album.KEY, new Random().Next());
                                    try
                                    {
                                        // A missing or unparsable date falls back to the current
                                        // time instead of dropping the album.
                                        album.LastUpdated = DateTime.Parse(item["LastUpdated"].ToString());
                                    }
                                    catch
                                    {
                                        album.LastUpdated = DateTime.Now;
                                    }
                                    list.Add(album);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        //image methods
        //http://wiki.smugmug.net/display/API/smugmug.images.get
        internal List<sImage> getImages(string AlbumID, string AlbumKey)
        {
            // Follows the same result rules as getAlbums: an empty or error reply gives an empty
            // list, and exceptions reach the caller. This includes a bad LastUpdated, which is
            // parsed here without a fallback.
            var list = new List<sImage>();
            string url;

            if (!_isLoginAnonymous)
                url = _BaseUrlSecure + "?SessionID=" + _SessionID + "&method=smugmug.images.get&Heavy=1&AlbumID=" + AlbumID + "&AlbumKey=" + AlbumKey + "&NickName=" + _UserName;
            else
                url = _BaseUrlSecure + "?SessionID=" + _SessionID + "&method=smugmug.images.get&Heavy=1&AlbumID=" + AlbumID + "&AlbumKey=" + AlbumKey;
            var @out = Helpers.HttpGet(url, 1);
            if (!string.IsNullOrEmpty(@out))
            {
                using (var sr = new StringReader(@out))
                using (var reader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    var o = (JToken)serializer.Deserialize(reader);

                    if (o.HasValues)
                    {
                        //check for errors in the returned query 
                        if (o["stat"].ToString() != "ok")
                        {
                            var error_code = o["code"].ToString();
                            var error_message = o["message"].ToString();
                            var method = o["method"].ToString();
                            AuthFaultCode = Convert.ToInt16(error_code);
                            log.ErrorFormat("error_code: {0}, error_message: {1}, method: {2}", error_code, error_message, method);
                        }
                        else
                        {
                            // Images sit under the reply's Album node. A reply without that node
                            // throws here.
                            var images = o["Album"]["Images"];

                            if (images.HasValues)
                            {
                                foreach (var item in images)
                                {
                                    var image = new sImage();
                                    image.ID = item["id"].ToString();
                                    image.KEY = item["Key"].ToString();
                                    image.FileName = item["FileName"].ToString();
                                    image.LastUpdated = DateTime.Parse(item["LastUpdated"].ToString());

                                    image.TinyURL = item["TinyURL"].ToString();
                                    // Takes the first field present out of OriginalURL,
                                    // X3LargeURL, X2LargeURL and XLargeURL. For example, an image
                                    // offering only X2LargeURL and XLargeURL gets the X2LargeURL
                                    // value.
                                    if (item["OriginalURL"] != null)
                                        image.OriginalURL = item["OriginalURL"].ToString();
                                    else
                                        if (item["X3LargeURL"] != null)
                                            image.OriginalURL = item["X3LargeURL"].ToString();
                                        else
                                            if (item["X2LargeURL"] != null)
                                                image.OriginalURL = item["X2LargeURL"].ToString();
                                            else
                                                image.OriginalURL = item["XLargeURL"].ToString();
                                    list.Add(image);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        internal bool logout()
        {
            // Credentials and session id are cleared only after an "ok" reply. On any failure they
            // stay set and false is returned.
            try
            {
                string url = _BaseUrlSecure+"?SessionID=" + _SessionID + "&method=smugmug.logout";

                var @out = Helpers.HttpGet(url, 1);

                if (!string.IsNullOrEmpty(@out))
                {
                    using (var sr = new StringReader(@out))
                    using (var reader = new JsonTextReader(sr))
                    {
                        var serializer = new JsonSerializer();
                        var o = (JToken)serializer.Deserialize(reader);

                        if (o.HasValues)
                        {
                            //check for errors in the returned query 
                            if (o["stat"].ToString() != "ok")
                            {
                                var error_code = o["code"].ToString();
                                var error_description = o["message"].ToString();
                                var method = o["method"].ToString();
                                AuthFaultCode = Convert.ToInt16(error_code);
                                log.ErrorFormat("error_code: {0}, error_message: {1}, method: {2}", error_code, error_description, method);
                                return false;
                            }

                            _UserName = string.Empty;
                            _Password = string.Empty;
                            _SessionID = string.Empty;

                            log.Debug("Smugmug: logout()");

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Unable to Authenticate: {0}", ex.Message);
            }

            return false;
        }

    }
}
