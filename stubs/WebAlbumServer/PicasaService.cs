// Stand-in for Picasa Web Albums' GData API: ClientLogin (service lh2) under /picasa/accounts/ClientLogin,
// a user's album feed under /picasa/data/feed/api/user/<user>?kind=album and an album's photo feed
// under /picasa/data/feed/api/user/<user>/albumid/<n>?kind=photo (Atom with gphoto:* and media:group;
// the feeds want the login's token), pictures under /picasa/photos/<user>/<album>/<file> and
// thumbnails under /picasa/s<size>/<user>/<album>/<file>.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace WebAlbumServer
{
    public class PicasaService : AlbumService
    {
        static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";
        static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        static readonly int[] ThumbnailSizes = { 72, 144, 288 };

        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();

        public override string Prefix { get { return "picasa"; } }

        public override void Handle(HttpListenerContext context, string path, NameValueCollection query)
        {
            Match thumbnail = Regex.Match(path, @"^s(\d+)/(.+)$");
            if (path == "accounts/ClientLogin")
                Login(context, Form(context, query));
            else if (path.StartsWith("data/feed/api/user/"))
                Feed(context, path.Substring("data/feed/api/user/".Length).Split('/'), query["kind"]);
            else if (path.StartsWith("photos/"))
                // imgmax caps the size asked for; the stand-in's pictures are sent as they are.
                ReplyPicture(context, Store.Picture(path.Substring("photos/".Length)), 0);
            else if (thumbnail.Success)
                ReplyPicture(context, Store.Picture(thumbnail.Groups[2].Value), int.Parse(thumbnail.Groups[1].Value));
            else
                Reply(context, 404, "text/plain", "unknown path");
        }

        private void Login(HttpListenerContext context, NameValueCollection form)
        {
            AlbumUser user = Store.FindUser(form["Email"]);
            if (form["service"] != "lh2")
                Reply(context, 403, "text/plain", "Error=ServiceDisabled\n");
            else if (user == null || user.Password != form["Passwd"])
                Reply(context, 403, "text/plain", "Error=BadAuthentication\n");
            else
            {
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = user.Name;
                // Real ClientLogin returns three different values; here SID, LSID and Auth are one
                // token, so any of them passes the feed check.
                Reply(context, 200, "text/plain", "SID=" + token + "\nLSID=" + token + "\nAuth=" + token + "\n");
            }
        }

        /// <summary>parts: "&lt;user&gt;" for the album feed, "&lt;user&gt;/albumid/&lt;n&gt;" for the photo feed.</summary>
        private void Feed(HttpListenerContext context, string[] parts, string kind)
        {
            string auth = context.Request.Headers["Authorization"] ?? "", who;
            // Tokens here live until the process ends and never lapse as ClientLogin tokens do.
            if (!auth.StartsWith("GoogleLogin auth=") || !_tokens.TryGetValue(auth.Substring("GoogleLogin auth=".Length), out who))
            {
                Reply(context, 401, "text/plain", "Token invalid");
                return;
            }
            string user = parts[0];
            if (Store.FindUser(user) == null)
            {
                Reply(context, 404, "text/plain", "Unknown user.");
                return;
            }
            XElement feed = new XElement(Atom + "feed", new XAttribute(XNamespace.Xmlns + "gphoto", GPhoto),
                new XAttribute(XNamespace.Xmlns + "media", Media), new XElement(Atom + "title", user));
            // A feed holds every entry in one answer; the start-index and max-results paging of
            // GData feeds is not offered.
            if (parts.Length == 1 && kind == "album")
                feed.Add(Store.Albums(user).Select((a, i) => AlbumEntry(a, i + 1)));
            else if (parts.Length == 3 && parts[1] == "albumid" && kind == "photo")
            {
                int number;
                int.TryParse(parts[2], out number);
                DirectoryInfo album = Store.Album(user, number);
                if (album == null)
                {
                    Reply(context, 404, "text/plain", "No album found.");
                    return;
                }
                feed.Add(Store.Pictures(album).Select(PhotoEntry));
            }
            else
            {
                Reply(context, 400, "text/plain", "unsupported feed");
                return;
            }
            Reply(context, 200, "application/atom+xml; charset=UTF-8", new XDocument(feed).ToString());
        }

        /// <summary>An album with its first picture as cover; an empty album has no cover thumbnail.</summary>
        private XElement AlbumEntry(DirectoryInfo album, int number)
        {
            var pictures = Store.Pictures(album);
            return new XElement(Atom + "entry",
                new XElement(Atom + "updated", XmlConvert.ToString(album.LastWriteTimeUtc, XmlDateTimeSerializationMode.Utc)),
                new XElement(Atom + "title", new XAttribute("type", "text"), album.Name),
                new XElement(GPhoto + "id", number),
                new XElement(GPhoto + "numphotos", pictures.Count),
                new XElement(Media + "group", pictures.Take(1).Select(p =>
                    new XElement(Media + "thumbnail", new XAttribute("url", Url("s160/" + Store.RelativePath(p)))))));
        }

        private XElement PhotoEntry(FileInfo picture)
        {
            string path = Store.RelativePath(picture);
            // Photo entries carry no gphoto:id, unlike Picasa's.
            return new XElement(Atom + "entry",
                new XElement(Atom + "updated", XmlConvert.ToString(picture.LastWriteTimeUtc, XmlDateTimeSerializationMode.Utc)),
                new XElement(Atom + "title", new XAttribute("type", "text"), picture.Name),
                new XElement(Media + "group",
                    new XElement(Media + "content", new XAttribute("url", Url("photos/" + path))),
                    ThumbnailSizes.Select(size => new XElement(Media + "thumbnail", new XAttribute("url", Url("s" + size + "/" + path))))));
        }
    }
}
