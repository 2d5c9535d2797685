// Stand-in for Facebook as the Facebook plug-in (007_OpenGraph) calls it: the REST auth.login POST
// under /facebook/api/method/auth.login, the Graph reads under /facebook/graph/... (a user, me, a
// user's albums a page at a time, a user's photos, an album's photos, a photo, friends, a profile
// picture), logout under /facebook/www/logout.php, and pictures under /facebook/photos/<user>/<album>/<file>.
// Ids: a user's is the user's name, an album's "<user>_<n>", a photo's "<user>_<n>_<m>" (the
// 1-based positions AlbumStore gives them). A user's photos (the plug-in's "Tagged" album) are
// all the pictures in that user's albums; a user's friends are the users listed for them in users.txt.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebAlbumServer
{
    public class FacebookService : AlbumService
    {
        /// <summary>Albums a page when the request sets no limit: small, so a client must follow paging.next.</summary>
        private const int PageSize = 1;

        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public override string Prefix { get { return "facebook"; } }

        public override void Handle(HttpListenerContext context, string path, NameValueCollection query)
        {
            string user;
            if (path == "api/method/auth.login")
                Reply(context, 200, "application/json", Login(Form(context, query)).ToString());
            else if (path == "www/logout.php")
                Reply(context, 200, "text/html", _sessions.TryRemove(query["access_token"] ?? "", out user) ? "logged out" : "not logged in");
            else if (path.StartsWith("photos/"))
            {
                int size;
                int.TryParse(query["size"], out size);
                ReplyPicture(context, Store.Picture(path.Substring("photos/".Length)), size);
            }
            else if (path.StartsWith("graph/"))
                Graph(context, path.Substring("graph/".Length).Trim('/').Split('/'), query);
            else
                Reply(context, 404, "text/plain", "unknown path");
        }

        private JObject Login(NameValueCollection form)
        {
            if (string.IsNullOrEmpty(form["access_token"]))
                return Fail(101, "Invalid API key", "The application key is missing.");
            AlbumUser found = Store.FindUser(form["email"]);
            if (found == null || found.Password != form["password"])
                return Fail(401, "Invalid credentials", "The e-mail address or password is incorrect.");
            string token = Guid.NewGuid().ToString("N");
            _sessions[token] = found.Name;
            return new JObject(new JProperty("access_token", token), new JProperty("uid", found.Name));
        }

        /// <summary>Answers /graph/&lt;id&gt;[/&lt;edge&gt;]; "me" is the token's user.</summary>
        private void Graph(HttpListenerContext context, string[] parts, NameValueCollection query)
        {
            string me;
            bool signedIn = _sessions.TryGetValue(query["access_token"] ?? "", out me);
            string id = parts[0] == "me" ? me : parts[0];
            string edge = parts.Length > 1 ? parts[1] : "";
            AlbumUser user = id == null ? null : Store.FindUser(id);

            // A user's name and picture are public; everything else needs a valid token.
            if (user != null && edge == "picture")
            {
                ReplyPicture(context, Store.Albums(user.Name).SelectMany(a => Store.Pictures(a)).FirstOrDefault(), 200);
                return;
            }
            if (user != null && edge == "")
            {
                ReplyJson(context, 200, UserJson(user));
                return;
            }
            if (!signedIn)
            {
                ReplyJson(context, 400, Error(190, "OAuthException", "Invalid OAuth access token."));
                return;
            }

            FileInfo picture = null;
            DirectoryInfo album = user == null ? Find(id, out picture) : null;
            if (user != null && edge == "albums")
                ReplyJson(context, 200, Page(context, query, Store.Albums(user.Name).Select((a, i) => AlbumJson(user.Name, i + 1, a)).ToList()));
            else if (user != null && edge == "photos")
                ReplyJson(context, 200, Page(context, query, Store.Albums(user.Name).SelectMany((a, i) => PhotosJson(user.Name + "_" + (i + 1), a)).ToList()));
            else if (user != null && edge == "friends")
                ReplyJson(context, 200, new JObject(new JProperty("data", new JArray(user.Friends.Select(Store.FindUser).Where(f => f != null).Select(f =>
                    new JObject(new JProperty("id", f.Name), new JProperty("name", f.Name)))))));
            else if (album != null && picture == null && edge == "photos")
                ReplyJson(context, 200, Page(context, query, PhotosJson(id, album)));
            else if (picture != null && edge == "")
                ReplyJson(context, 200, PhotoJson(id, picture));
            else
                ReplyJson(context, 400, Error(100, "GraphMethodException", "Unsupported get request."));
        }

        /// <summary>The album, and for a photo's id also the photo, that an id names; null when it names neither.</summary>
        private DirectoryInfo Find(string id, out FileInfo picture)
        {
            picture = null;
            string[] parts = id.Split('_');
            int a, p;
            if (parts.Length >= 3 && int.TryParse(parts[parts.Length - 2], out a) && int.TryParse(parts[parts.Length - 1], out p))
            {
                DirectoryInfo album = Store.Album(string.Join("_", parts.Take(parts.Length - 2)), a);
                picture = Store.Pictures(album).ElementAtOrDefault(p - 1);
                if (picture != null)
                    return album;
            }
            if (parts.Length >= 2 && int.TryParse(parts[parts.Length - 1], out a))
                return Store.Album(string.Join("_", parts.Take(parts.Length - 1)), a);
            return null;
        }

        private static JObject UserJson(AlbumUser user)
        {
            return new JObject(new JProperty("id", user.Name), new JProperty("name", user.Name),
                new JProperty("first_name", user.Name), new JProperty("last_name", ""));
        }

        private JObject AlbumJson(string user, int number, DirectoryInfo album)
        {
            var json = new JObject(new JProperty("id", user + "_" + number), new JProperty("name", album.Name),
                new JProperty("count", Store.Pictures(album).Count), new JProperty("updated_time", Time(album.LastWriteTimeUtc)));
            // Like Facebook, an empty album has no cover photo.
            if (Store.Pictures(album).Count > 0)
                json.Add("cover_photo", user + "_" + number + "_1");
            return json;
        }

        private List<JObject> PhotosJson(string albumId, DirectoryInfo album)
        {
            return Store.Pictures(album).Select((p, i) => PhotoJson(albumId + "_" + (i + 1), p)).ToList();
        }

        /// <summary>A photo with its sizes largest first: the original, then 720 and 180 pixels.</summary>
        private JObject PhotoJson(string id, FileInfo picture)
        {
            string url = Url("photos/" + Store.RelativePath(picture));
            return new JObject(new JProperty("id", id), new JProperty("created_time", Time(picture.LastWriteTimeUtc)),
                new JProperty("source", url + "?size=720"),
                new JProperty("images", new JArray(new JObject(new JProperty("source", url)),
                    new JObject(new JProperty("source", url + "?size=720")), new JObject(new JProperty("source", url + "?size=180")))));
        }

        /// <summary>One page, {"data":[…],"paging":{"next":…}}: limit items from offset, next only while more remain.</summary>
        private static JObject Page(HttpListenerContext context, NameValueCollection query, List<JObject> items)
        {
            int limit, offset;
            if (!int.TryParse(query["limit"], out limit) || limit < 1)
                limit = PageSize;
            int.TryParse(query["offset"], out offset);
            var page = new JObject(new JProperty("data", new JArray(items.Skip(offset).Take(limit))));
            if (offset + limit < items.Count)
            {
                NameValueCollection next = HttpUtility.ParseQueryString(context.Request.Url.Query);
                next["offset"] = (offset + limit).ToString();
                page.Add("paging", new JObject(new JProperty("next", context.Request.Url.GetLeftPart(UriPartial.Path) + "?" + next)));
            }
            return page;
        }

        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'");
        }

        private static void ReplyJson(HttpListenerContext context, int status, JObject body)
        {
            Reply(context, status, "application/json", body.ToString());
        }

        /// <summary>The REST API's failure answer; error_data is itself JSON text.</summary>
        private static JObject Fail(int code, string title, string message)
        {
            return new JObject(new JProperty("error_code", code), new JProperty("error_msg", title),
                new JProperty("error_data", new JObject(new JProperty("error_title", title), new JProperty("error_message", message)).ToString()));
        }

        /// <summary>The Graph API's failure answer.</summary>
        private static JObject Error(int code, string type, string message)
        {
            return new JObject(new JProperty("error", new JObject(new JProperty("message", message),
                new JProperty("type", type), new JProperty("code", code))));
        }
    }
}
