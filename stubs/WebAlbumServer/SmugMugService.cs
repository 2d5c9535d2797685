// Stand-in for SmugMug's JSON API 1.2.2: login with password or anonymously, albums, images and
// logout under /smugmug/api/..., pictures under /smugmug/photos/<user>/<album>/<file>, and the
// album thumbnail under /smugmug/<user>/photos/random.mg.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace WebAlbumServer
{
    public class SmugMugService : AlbumService
    {
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public override string Prefix { get { return "smugmug"; } }

        public override void Handle(HttpListenerContext context, string path, NameValueCollection query)
        {
            if (path.StartsWith("api/"))
                Reply(context, 200, "application/json", Call(query).ToString());
            else if (path.StartsWith("photos/"))
                ReplyPicture(context, Store.Picture(path.Substring("photos/".Length)), query["size"] == "tiny" ? 100 : 0);
            else if (path.EndsWith("/photos/random.mg"))
                ReplyPicture(context, Store.Pictures(AlbumOf(path.Substring(0, path.IndexOf('/')), query)).FirstOrDefault(), 150);
            else
                Reply(context, 404, "text/plain", "unknown path");
        }

        private JObject Call(NameValueCollection query)
        {
            string method = query["method"] ?? "";
            string user;
            switch (method)
            {
                case "smugmug.login.withPassword":
                    // No APIKey is checked on password login, while SmugMug wants one on every
                    // call.
                    AlbumUser found = Store.FindUser(query["EmailAddress"]);
                    if (found == null || found.Password != query["Password"])
                        return Fail(1, "invalid login", method);
                    return Login(found.Name);
                case "smugmug.login.anonymously":
                    if (string.IsNullOrEmpty(query["APIKey"]))
                        return Fail(18, "invalid API key", method);
                    // Unlike SmugMug, where an anonymous session has no user, this session belongs
                    // to whatever EmailAddress is sent, or to null without one; a null user makes
                    // every album list empty unless NickName names a user.
                    return Login(query["EmailAddress"]);
                case "smugmug.logout":
                    if (!_sessions.TryRemove(query["SessionID"] ?? "", out user))
                        return Fail(3, "invalid session", method);
                    return new JObject(new JProperty("stat", "ok"), new JProperty("method", method));
            }
            // Sessions here never expire; they last until logout or the process ends.
            if (!_sessions.TryGetValue(query["SessionID"] ?? "", out user))
                return Fail(3, "invalid session", method);
            // NickName, when sent, says whose albums are meant; otherwise the session's user.
            user = query["NickName"] ?? user;
            switch (method)
            {
                case "smugmug.albums.get":
                    var albums = Store.Albums(user);
                    return new JObject(new JProperty("stat", "ok"), new JProperty("method", method),
                        new JProperty("Albums", new JArray(albums.Select((a, i) => new JObject(
                            new JProperty("id", i + 1), new JProperty("Key", Key(a.Name)),
                            new JProperty("Title", a.Name), new JProperty("ImageCount", Store.Pictures(a).Count),
                            new JProperty("LastUpdated", a.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss")))))));
                case "smugmug.images.get":
                    var album = AlbumOf(user, query);
                    if (album == null)
                        return Fail(4, "invalid album", method);
                    // Image ids number the store's pictures (users, from Albums(""), albums, pictures, each by name) on
                    // from past its album count: as the service's, unique across albums and users, and
                    // none equals an album's number (tiles and thumbnails share the kiosk's downloads).
                    var all = Store.Albums("").SelectMany(d => Store.Albums(d.Name)).ToList();
                    int before = all.Count + all.TakeWhile(a => !a.FullName.Equals(album.FullName, StringComparison.OrdinalIgnoreCase))
                        .Sum(a => Store.Pictures(a).Count);
                    return new JObject(new JProperty("stat", "ok"), new JProperty("method", method),
                        new JProperty("Album", new JObject(new JProperty("id", query["AlbumID"]), new JProperty("Key", query["AlbumKey"]),
                            new JProperty("Images", new JArray(Store.Pictures(album).Select((p, i) => new JObject(
                                new JProperty("id", before + i + 1), new JProperty("Key", Key(p.Name)), new JProperty("FileName", p.Name),
                                new JProperty("LastUpdated", p.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss")),
                                new JProperty("TinyURL", Url("photos/" + Store.RelativePath(p)) + "?size=tiny"),
                                new JProperty("OriginalURL", Url("photos/" + Store.RelativePath(p))))))))));
            }
            return Fail(5, "invalid method", method);
        }

        private JObject Login(string user)
        {
            string id = Guid.NewGuid().ToString("N");
            _sessions[id] = user;
            return new JObject(new JProperty("stat", "ok"), new JProperty("method", "smugmug.login"),
                new JProperty("Login", new JObject(new JProperty("Session", new JObject(new JProperty("id", id))))));
        }

        /// <summary>The album that AlbumID and AlbumKey name, or null when the key does not fit.</summary>
        private System.IO.DirectoryInfo AlbumOf(string user, NameValueCollection query)
        {
            int number;
            int.TryParse(query["AlbumID"], out number);
            var album = Store.Album(user, number);
            return album != null && Key(album.Name) == query["AlbumKey"] ? album : null;
        }

        private static string Key(string name)
        {
            // Keys are a hash of the folder or file name, not SmugMug's per-item random keys, so
            // renaming changes the key; an empty name keeps the seed 17 and gives "00000011".
            return ((uint)name.Aggregate(17, (h, c) => h * 31 + c)).ToString("x8");
        }

        private static JObject Fail(int code, string message, string method)
        {
            return new JObject(new JProperty("stat", "fail"), new JProperty("code", code),
                new JProperty("message", message), new JProperty("method", method));
        }
    }
}
