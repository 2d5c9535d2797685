/*
 * Wraps one signed-in session with the Graph web service. Login posts the stored credentials and
 * an app key from GetKey to the auth.login endpoint, then keeps the returned access token and the
 * user. The later calls (getAlbums, getImages, getFriends, getImage, logout) put that token into
 * GET requests made through Helpers.HttpGet. Their JSON replies are parsed with Newtonsoft into
 * oUser, oAlbum and oPhoto objects. Login has to succeed first, or those calls send an empty
 * token. Failures are logged through log4net, and the caller gets partial or fallback results
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System.Reflection;
using System.Xml.Linq;
using System.Configuration;
using WebProviders;

namespace OpenGraph
{
	/// <summary>
	/// Holds the credentials, the access token and a friends cache, so each instance serves a
	/// single account.
	/// </summary>
	public class Graph
	{
        /// <summary>
        /// The logger is named after the declaring type, Graph, so every message from this class
        /// shares that logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by a successful Login through getUser, or filled lazily by the User getter.
        /// </summary>
        private oUser _User;
		/// <summary>
		/// Filled once by getFriends and reused on later calls; only logout empties it.
		/// </summary>
		private List<oUser> _friends = new List<oUser>();
		/// <summary>
		/// The credentials are kept from construction until logout. The access token stays empty
		/// until Login succeeds.
		/// </summary>
		private string _UserName = string.Empty, _Password = string.Empty, _AccessToken = string.Empty;

	    /// <summary>
	    /// Only the album listing query sends this locale.
	    /// </summary>
	    private string m_strLocale = "en_US";

        // The service addresses can be pointed elsewhere in the program's config file (appSettings).
        private static string GraphUrl { get { return ConfigurationManager.AppSettings["FacebookGraphUrl"] ?? "https://graph.facebook.com/"; } }
        /// <summary>
        /// Read from configuration on every access. Login uses ApiUrl and logout uses WwwUrl, each
        /// falling back to the built-in address when the key is absent.
        /// </summary>
        private static string ApiUrl { get { return ConfigurationManager.AppSettings["FacebookApiUrl"] ?? "https://api.facebook.com/"; } }
        private static string WwwUrl { get { return ConfigurationManager.AppSettings["FacebookWwwUrl"] ?? "https://www.facebook.com/"; } }

		/// <summary>
		/// Only stores the credentials; no request is made until Login.
		/// </summary>
		internal Graph(string userName, string password)
		{
			_UserName = userName;
			_Password = password;
		}

		internal oUser User
		{
			get
			{
				// If Login has already set _User, it is returned without a request.
				if (_User == null)
				{
					try
					{
						// The object is created before the request, so the catch below has to
						// reset it to null; the next read then tries again.
						_User = new oUser();
						// Name fields are requested, but only id is copied, so a user loaded this
						// way has an empty name.
						String result = Helpers.HttpGet(String.Format(GraphUrl + "me/?access_token={0}&fields=id,name,first_name,last_name", _AccessToken), 1);
						using (StringReader sr = new StringReader(result))
						{
							using (JsonReader jr = new JsonTextReader(sr))
							{
								JsonSerializer ser = new JsonSerializer();
								JToken t = ser.Deserialize<JToken>(jr);

								// If the reply has no "id", ToString on null throws and the getter
								// returns null.
								_User.id = t["id"].ToString();
							}
						}
					}
					catch
					{
						_User = null;
					}
				}

				return _User;
			}
		}

        /// <summary>
        /// Null until the first Login. Each attempt resets it to 0, sets 101 when the POST returns
        /// nothing, and otherwise sets the service's error_code.
        /// </summary>
        internal int? AuthFaultCode { get; private set; }

        public string CurrentLocale
        {
            get { return m_strLocale; }
            set { m_strLocale = value; }
        }

		internal bool Login()
		{
			try
			{
                // The format string's placeholders receive the user name, the password and the
                // key, in that order.
                String url_params = string.Format(Constants.LoginUrlParams, _UserName, _Password, GetKey());

                AuthFaultCode = 0;
                // PostHTTP turns every transport or HTTP failure into an empty string, which is
                // caught by the check below.
                string r = PostHTTP(ApiUrl + "method/auth.login", url_params);

                if (string.IsNullOrEmpty(r))
                {
                    AuthFaultCode = 101;
                    return false;
                }

                using (StringReader sr = new StringReader(r))
                {
                    using (JsonReader jr = new JsonTextReader(sr))
                    {
                        JsonSerializer ser = new JsonSerializer();
                        JToken t = ser.Deserialize<JToken>(jr);

                        // A reply with no values skips both branches and returns false with the
                        // fault code still 0.
                        if (t.HasValues)
                        {
                            if (t["error_code"] != null)
                            {
                                string code = t["error_code"].ToString();
                                // A code that does not fit in an Int16 throws before the
                                // assignment; the outer catch then returns false with the fault
                                // code left at 0.
                                AuthFaultCode = Convert.ToInt16(code);

                                if (t["error_data"] != null)
                                {
                                    string data = t["error_data"].ToString();
                                    if (!String.IsNullOrEmpty(data))
                                    {
                                        // error_data is parsed again as its own object. If it
                                        // lacks error_title or error_message, the throw leaves
                                        // AuthFaultCode already set.
                                        JObject edata = JObject.Parse(data);
                                        string error_title = edata["error_title"].ToString();
                                        string error_message = edata["error_message"].ToString();

                                        log.ErrorFormat("error_code: {0}, error_title: {1}, error_message: {2}", code, error_title, error_message);
                                    }
                                }
                                else
                                    log.ErrorFormat("error_code: {0}, error_title: {1}, error_message: {2}", code, "Unknown", "Unknown");

                                return false;
                            }
                            else
                            {
                                // The token is stored before getUser runs. If "uid" is missing,
                                // the throw returns false even though _AccessToken has already
                                // changed.
                                _AccessToken = t["access_token"].ToString();
                                _User = getUser(t["uid"].ToString());
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // AuthFaultCode keeps whatever value it held when the exception was thrown.
                log.ErrorFormat("Unable to Authenticate: {0}", ex.Message);
            }

			return false;
		}

		/// <summary>
		/// Returns a "Tagged" pseudo-album plus every album from all pages, newest first. On an
		/// exception part-way through, it returns whatever was gathered so far.
		/// </summary>
		internal List<oAlbum> getAlbums(string id)
		{
			List<oAlbum> result = new List<oAlbum>();

            // Keyed by album id, so an id that shows up again on a later page is skipped and the
            // first copy is kept.
            Dictionary<string, oAlbum> albumsById = new Dictionary<string, oAlbum>();

            try
            {
                oAlbum taggedPhotos = getTaggedPhotos(id);
                if (taggedPhotos != null)
                    result.Add(taggedPhotos);

                String r = Helpers.HttpGet(string.Format(GraphUrl + "{0}/albums?access_token={1}&fields=id,name,count,updated_time,cover_photo&locale={2}", id, _AccessToken, m_strLocale), 1);

                // Each pass parses the current page, then either fetches paging.next or clears r
                // so the loop stops.
                do
                {
                    using (StringReader sr = new StringReader(r))
                    {
                        using (JsonReader jr = new JsonTextReader(sr))
                        {
                            JsonSerializer ser = new JsonSerializer();
                            JToken t = ser.Deserialize<JToken>(jr);

                            JToken tok = t["data"];
                            // If "data" is missing, tok is null and the outer catch ends the
                            // paging.
                            if (tok.HasValues)
                            {
                                foreach (JToken o in tok)
                                {
                                    // A missing field or an unparsable date skips only that album.
                                    try
                                    {
                                        oAlbum a;
                                        if (albumsById.TryGetValue(o["id"].ToString(), out a)) continue;
                                        a = new oAlbum();
                                        a.id = o["id"].ToString();
                                        a.name = o["name"].ToString();
                                        a.count = o["count"].ToString();

                                        // Costs one extra request per album; getImage returns the
                                        // local folder icon when no source is found.
                                        a.CoverPhoto = getImage(o["cover_photo"].ToString());

                                        a.updated_time = DateTime.Parse(o["updated_time"].ToString());
                                        // Added only after every field is set, so a half-built
                                        // album never reaches the result.
                                        albumsById.Add(a.id, a);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            // Cleared first, so a page without a next link ends the loop.
                            r = string.Empty;

                            if (t["paging"] != null && t["paging"]["next"] != null)
                            {
                                string nextLink = t["paging"]["next"].ToString();
                                r = Helpers.HttpGet(nextLink, 1);
                            }
                        }
                    }
                } while (!string.IsNullOrEmpty(r));

                // The tagged pseudo-album is already in result; the deduplicated albums follow it
                // before sorting.
                result.AddRange(albumsById.Values);

                // The tagged entry is stamped with DateTime.Now, so it sorts ahead of any album
                // with an earlier updated_time.
                return result.OrderByDescending(a => a.updated_time).ToList();
            }
            catch (Exception ex)
            {
                log.Error("OpenGraph.getAlbums(): " + ex.Message);

                // The partial path returns the albums collected before the failure, plus the
                // tagged entry if it was added.
                foreach (KeyValuePair<string, oAlbum> pair in albumsById)
                {
                    result.Add(pair.Value);
                }

                return result.OrderByDescending(a => a.updated_time).ToList();
            }
        }

        /// <summary>
        /// Makes one request with limit=9999 and does not follow paging, so the count covers only
        /// the first page. The pseudo-album takes the given id as its own, so getImages on it hits
        /// the same photos endpoint.
        /// </summary>
        private oAlbum getTaggedPhotos(string id)
        {
            oAlbum taggedPhotos = null;

            try
            {
                string r = Helpers.HttpGet(string.Format(GraphUrl + "{0}/photos?access_token={1}&limit=9999&fields=id,created_time,images", id, _AccessToken), 1);
                using (StringReader sr = new StringReader(r))
                {
                    using (JsonReader jr = new JsonTextReader(sr))
                    {
                        JsonSerializer ser = new JsonSerializer();
                        JToken t = ser.Deserialize<JToken>(jr);
                        JToken tok = t["data"];
                        int photosTaggedCount = 0;
                        // If "data" is missing, tok is null; the exception is logged and null is
                        // returned.
                        if (tok.HasValues)
                        {
                            foreach (JToken o in tok)
                            {
                                photosTaggedCount++;
                            }
                        }
                        if (photosTaggedCount > 0)
                        {
                            taggedPhotos = new oAlbum();
                            taggedPhotos.id = id;
                            taggedPhotos.name = "Tagged";
                            taggedPhotos.CoverPhoto = "./Res/Images/bluefolder.png";
                            taggedPhotos.count = photosTaggedCount.ToString();
                            // The current time keeps this entry at the top of getAlbums'
                            // newest-first sort.
                            taggedPhotos.updated_time = DateTime.Now;
                            return taggedPhotos;
                        }
                    }
                    // With zero photos this returns null, and getAlbums leaves the pseudo-album
                    // out.
                    return null;
                }
            }
            catch (Exception ex)
            {
                taggedPhotos = null;
                log.Error("OpenGraph.getTaggedPhotos(): " + ex.Message);
            }

            return taggedPhotos;
        }

		/// <summary>
		/// Follows paging like getAlbums and returns the photos newest first. Whatever was
		/// collected is returned even when a later page fails.
		/// </summary>
		internal List<oPhoto> getImages(string AlbumID)
		{
			List<oPhoto> photos = new List<oPhoto>();

            try
            {
                string r = Helpers.HttpGet(string.Format(GraphUrl + "{0}/photos?access_token={1}&limit=9999&fields=id,created_time,images", AlbumID, _AccessToken), 1);

                do
                {
                    using (StringReader sr = new StringReader(r))
                    {
                        using (JsonReader jr = new JsonTextReader(sr))
                        {
                            JsonSerializer ser = new JsonSerializer();
                            JToken t = ser.Deserialize<JToken>(jr);

                            JToken tok = t["data"];
                            if (tok.HasValues)
                            {
                                foreach (JToken o in tok)
                                {
                                    // A photo with fewer than three images entries, a missing
                                    // field or a bad date throws here and is skipped alone.
                                    try
                                    {
                                        oPhoto p = new oPhoto();
                                        p.id = o["id"].ToString();
                                        p.created_time = DateTime.Parse(o["created_time"].ToString());
                                        JToken images = o["images"];
                                        // Sources are taken by position: entry 0 for the original,
                                        // 1 for large, and 2 for both medium and thumbnail.
                                        p.ImageOriginal = images[0]["source"].ToString();
                                        p.ImageLarge = images[1]["source"].ToString();
                                        p.ImageMedium = images[2]["source"].ToString();
                                        p.ImageThumbnail = images[2]["source"].ToString();
                                        photos.Add(p);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            r = string.Empty;

                            if (t["paging"] != null && t["paging"]["next"] != null)
                            {
                                string nextLink = t["paging"]["next"].ToString();
                                r = Helpers.HttpGet(nextLink, 1);
                            }
                        }
                    }
                } while (!string.IsNullOrEmpty(r));

                return photos.OrderByDescending(o => o.created_time).ToList();
            }
            catch (Exception ex)
            {
                log.Error("OpenGraph.getImages(): " + ex.Message);

                return photos.OrderByDescending(o => o.created_time).ToList();
            }
        }

		internal List<oUser> getFriends()
		{
			// Once the cache holds any friend, no request is made. A fetch that failed part-way
			// therefore leaves a partial list that is served from then on.
			if (_friends.Count > 0)
				return _friends.OrderBy(o => o.last_name).ToList();

            try
            {
                string result = Helpers.HttpGet(string.Format(GraphUrl + "me/friends?access_token={0}", _AccessToken), 1);

                if (!string.IsNullOrEmpty(result))
                {
                    using (StringReader sr = new StringReader(result))
                    {
                        using (JsonReader jr = new JsonTextReader(sr))
                        {
                            JsonSerializer ser = new JsonSerializer();
                            JToken t = ser.Deserialize<JToken>(jr);

                            JToken tok = t["data"];
                            if (tok.HasValues)
                            {
                                foreach (JToken o in tok)
                                {
                                    oUser u = new oUser();

                                    u.id = o["id"].ToString();
                                    u.name = o["name"].ToString();

                                    // The name is split on single spaces: "Ann Marie Lee" gives
                                    // first "Ann" and last "Lee". A one-word name leaves both
                                    // fields unset.
                                    string[] name = u.name.Split(' ');
                                    // Handle potential errors with Facebook's name scheme
                                    if (name.Length >= 2)
                                    {
                                        u.first_name = name[0];
                                        u.last_name = name[name.Length - 1];
                                    }

                                    // Only builds a URL string; no request is made for the
                                    // picture.
                                    u.profile_picture = getProfilePicture(u.id);

                                    _friends.Add(u);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("OpenGraph.getFriends(): " + ex.Message);
			}

			return _friends.OrderBy(o => o.last_name).ToList();
		}

        /// <summary>
        /// Sends no access token. Returns null for an empty reply, a reply with no values, a
        /// missing name field or any exception.
        /// </summary>
        internal oUser getUser(string id)
        {
            try
            {
                string result = Helpers.HttpGet(string.Format(GraphUrl + "{0}?fields=id,name,first_name,last_name", id), 1);

                if (!string.IsNullOrEmpty(result))
                {
                    using (StringReader sr = new StringReader(result))
                    {
                        using (JsonReader jr = new JsonTextReader(sr))
                        {
                            JsonSerializer ser = new JsonSerializer();
                            JToken t = ser.Deserialize<JToken>(jr);

                            if (t.HasValues)
                            {
                                // A missing name, first_name or last_name makes ToString throw;
                                // the catch logs it and null is returned.
                                return new oUser
                                {
                                    id = id,
                                    name = t["name"].ToString(),
                                    first_name = t["first_name"].ToString(),
                                    last_name = t["last_name"].ToString(),
                                    profile_picture = getProfilePicture(id)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("OpenGraph.getUser(): " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Resolves a photo id to its "source" URL. It falls back to the local folder icon when
        /// there is no token, the reply is empty, there is no source, or the call fails.
        /// </summary>
        private string getImage(string id)
        {
            try
            {
                if (!string.IsNullOrEmpty(_AccessToken))
                {
                    string result = Helpers.HttpGet(String.Format(GraphUrl + "{0}?access_token={1}", id, _AccessToken), 1);
                    if (!String.IsNullOrEmpty(result))
                    {
                        using (StringReader sr = new StringReader(result))
                        {
                            using (JsonReader jr = new JsonTextReader(sr))
                            {
                                JsonSerializer ser = new JsonSerializer();
                                JToken t = ser.Deserialize<JToken>(jr);

                                if (t.HasValues && t["source"] != null)
                                {
                                    return t["source"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("OpenGraph.getImage(): " + ex.Message);
            }

            // The same relative icon path is used as the cover of the tagged pseudo-album.
            return "./Res/Images/bluefolder.png";
        }

        private string getProfilePicture(string id)
        {
            // The URL carries no access token and asks for the large picture type.
            return String.Format(GraphUrl + "{0}/picture?type=large", id);
        }

        /// <summary>
        /// Posts url_params as a UTF-8 body and returns the response text. Any exception, including
        /// the WebException that GetResponse throws for an error status, gives an empty string.
        /// </summary>
        private string PostHTTP(string url, string url_params)
		{
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "PhotoStation";
                req.Method = "POST";

                //uri parameters//
                byte[] sentData = Encoding.UTF8.GetBytes(url_params);
                // The length counts encoded bytes, not characters: "é" counts as 2.
                req.ContentLength = sentData.Length;

                using (Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sentData, 0, sentData.Length);
                    sendStream.Close();

                }

                // Both the response and the reader are closed before the text is returned.
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                using (StreamReader sr = new StreamReader(res.GetResponseStream()))
                {
                    string returnvalue = sr.ReadToEnd();
                    res.Close();
                    sr.Close();
                    return returnvalue;
                }
            }
            catch (Exception ex)
            {
                log.Error("PostHTTP(): " + ex.Message);
            }

            return string.Empty;
		}

		/// <summary>
		/// The logout reply is ignored. _User and AuthFaultCode are not reset, so the User getter
		/// still returns the old user.
		/// </summary>
		internal void logout()
		{
			Helpers.HttpGet(string.Format(WwwUrl + "logout.php?&access_token={0}", _AccessToken), 1);
			_friends.Clear();
			_UserName = string.Empty;
			_Password = string.Empty;
			_AccessToken = string.Empty;
		}

        /// <summary>
        /// Returns an "id|secret" pair. The WAG pair is chosen only when ./Res/FB.xml exists,
        /// relative to the working directory, and its Type element reads "WAG"; otherwise the
        /// generic Constants pair is used.
        /// </summary>
        private string GetKey()
        {
            try
            {
                if (File.Exists("./Res/FB.xml"))
                {
                    XElement el = XElement.Load("./Res/FB.xml");
                    // A file without a Type element is logged as corrupt and falls back to the
                    // generic key.
                    if (el.Element("Type") != null)
                    {
                        switch (el.Element("Type").Value)
                        {
                            case "WAG":
                                return "YOUR_WAG_APP_ID" + "|" + "YOUR_WAG_APP_SECRET";
                        }
                    }
                    else
                        log.Warn("FB.xml file is corrupt");
                }
            }
            catch (Exception ex)
            {
                // A load or parse failure is only a warning; the generic key is returned below.
                log.Warn("Unable to load FB.xml: " + ex.Message);
            }

            // Reached for a missing file, a missing Type element, any Type other than "WAG", or a
            // load error.
            log.Info("Using GENERIC KEY");
            return Constants.ApiKey + "|" + Constants.ApiSecret;
        }
	}
}
