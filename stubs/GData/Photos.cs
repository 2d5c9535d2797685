// Stand-in for Google's GData .NET client (Google.GData.Photos): logs in to Picasa Web Albums through
// ClientLogin (service "lh2") and reads a user's album feed and an album's photo feed as Atom XML.
// The addresses can be pointed elsewhere in the program's config file (appSettings).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Photos
{
    public class PicasaService
    {
        private static string LoginUrl { get { return ConfigurationManager.AppSettings["PicasaLoginUrl"] ?? "https://www.google.com/accounts/ClientLogin"; } }

        private readonly string _applicationName;
        private string _userName;
        private string _password;
        private string _token;

        public PicasaService(string applicationName)
        {
            _applicationName = applicationName;
        }

        public void setUserCredentials(string username, string password)
        {
            _userName = username;
            _password = password;
            _token = null;
        }

        /// <summary>
        /// Asks the login service for a token with the credentials. A refusal for a wrong user name or
        /// password raises InvalidCredentialsException; other refusals the WebException.
        /// </summary>
        public string QueryAuthenticationToken()
        {
            string form = "accountType=HOSTED_OR_GOOGLE&Email=" + Uri.EscapeDataString(_userName ?? "")
                + "&Passwd=" + Uri.EscapeDataString(_password ?? "") + "&service=lh2&source=" + Uri.EscapeDataString(_applicationName ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(LoginUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(form);
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            string reply;
            try
            {
                using (WebResponse response = request.GetResponse())
                    reply = ReadAll(response);
            }
            catch (WebException ex)
            {
                // A refusal comes back as 403 with "Error=<reason>" in the body.
                if (ex.Response != null && Field(ReadAll(ex.Response), "Error") == "BadAuthentication")
                    throw new InvalidCredentialsException("Invalid credentials");
                throw;
            }
            _token = Field(reply, "Auth");
            return _token;
        }

        /// <summary>Reads the query's feed, sending the login token.</summary>
        public PicasaFeed Query(PicasaQuery query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query.Uri);
            request.Headers["GData-Version"] = "2";
            if (_token != null)
                request.Headers[HttpRequestHeader.Authorization] = "GoogleLogin auth=" + _token;
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
                return new PicasaFeed(XDocument.Load(stream));
        }

        private static string ReadAll(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>The value of a "Name=value" line of a login reply, or null.</summary>
        private static string Field(string reply, string name)
        {
            foreach (string line in reply.Split('\n'))
            {
                if (line.StartsWith(name + "="))
                    return line.Substring(name.Length + 1).Trim();
            }
            return null;
        }
    }

    /// <summary>A feed address with the kind of entries asked for.</summary>
    public class PicasaQuery
    {
        private static string FeedUrl { get { return ConfigurationManager.AppSettings["PicasaFeedUrl"] ?? "https://picasaweb.google.com/data/feed/api/"; } }

        private readonly string _baseUri;
        private readonly string _kind;

        protected PicasaQuery(string baseUri, string kind)
        {
            _baseUri = baseUri;
            _kind = kind;
        }

        public Uri Uri
        {
            get { return new Uri(_baseUri + "?kind=" + _kind); }
        }

        /// <summary>The feed of a user's albums.</summary>
        public static string CreatePicasaUri(string user)
        {
            return FeedUrl + "user/" + Uri.EscapeDataString(user);
        }

        /// <summary>The feed of one album of a user.</summary>
        public static string CreatePicasaUri(string user, string albumId)
        {
            return CreatePicasaUri(user) + "/albumid/" + Uri.EscapeDataString(albumId);
        }
    }

    public class AlbumQuery : PicasaQuery
    {
        public AlbumQuery(string uri) : base(uri, "album") { }
    }

    public class PhotoQuery : PicasaQuery
    {
        public PhotoQuery(string uri) : base(uri, "photo") { }
    }

    public class PicasaFeed
    {
        public static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        public List<PicasaEntry> Entries { get; private set; }

        internal PicasaFeed(XDocument feed)
        {
            Entries = new List<PicasaEntry>();
            foreach (XElement entry in feed.Root.Elements(Atom + "entry"))
                Entries.Add(new PicasaEntry(entry));
        }
    }

    /// <summary>An album or photo entry: Atom title and updated time, gphoto:* values and media:group.</summary>
    public class PicasaEntry
    {
        public static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";

        private readonly XElement _entry;

        public AtomTextConstruct Title { get; private set; }
        public DateTime Updated { get; private set; }
        public MediaGroup Media { get; private set; }

        internal PicasaEntry(XElement entry)
        {
            _entry = entry;
            Title = new AtomTextConstruct { Text = (string)entry.Element(PicasaFeed.Atom + "title") };
            string updated = (string)entry.Element(PicasaFeed.Atom + "updated");
            Updated = updated == null ? DateTime.MinValue : XmlConvert.ToDateTime(updated, XmlDateTimeSerializationMode.Local);
            Media = new MediaGroup(entry.Element(MediaGroup.Namespace + "group"));
        }

        /// <summary>The text of the entry's gphoto:&lt;name&gt; element, or null.</summary>
        internal string GetPhotoExtensionValue(string name)
        {
            return (string)_entry.Element(GPhoto + name);
        }
    }

    /// <summary>Reads an album entry's values.</summary>
    public class AlbumAccessor
    {
        private readonly PicasaEntry _entry;

        public AlbumAccessor(PicasaEntry entry)
        {
            _entry = entry;
        }

        public string Id { get { return _entry.GetPhotoExtensionValue("id"); } }
        public string AlbumTitle { get { return _entry.Title.Text; } }
        public uint NumPhotos { get { return uint.Parse(_entry.GetPhotoExtensionValue("numphotos") ?? "0"); } }
    }
}
