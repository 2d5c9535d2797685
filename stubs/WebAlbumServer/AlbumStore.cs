// Stand-in for the web-album services: the users, albums and pictures they serve, read from a folder.
// <root>/users.txt holds one user a line: "<name> <password> [<friend>,<friend>...]";
// <root>/<name>/<album>/ holds that album's pictures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace WebAlbumServer
{
    public class AlbumUser
    {
        public string Name;
        public string Password;
        public List<string> Friends = new List<string>();
    }

    public class AlbumStore
    {
        static readonly string[] PictureTypes = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif" };

        public string Root { get; private set; }

        public AlbumStore(string root)
        {
            Root = Path.GetFullPath(root);
        }

        /// <summary>Users from users.txt, read on every call so the folder can change while serving.</summary>
        public List<AlbumUser> Users()
        {
            var users = new List<AlbumUser>();
            string file = Path.Combine(Root, "users.txt");
            if (!File.Exists(file))
                return users;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts[0].StartsWith("#"))
                    continue;
                var user = new AlbumUser { Name = parts[0], Password = parts[1] };
                if (parts.Length > 2)
                    user.Friends.AddRange(parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                users.Add(user);
            }
            return users;
        }

        public AlbumUser FindUser(string name)
        {
            return Users().FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user's album folders, sorted by name; their 1-based position is the album's number.</summary>
        public List<DirectoryInfo> Albums(string user)
        {
            var dir = new DirectoryInfo(Path.Combine(Root, user ?? ""));
            if (user == null || !dir.Exists)
                return new List<DirectoryInfo>();
            return dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).ToList();
        }

        public DirectoryInfo Album(string user, int number)
        {
            var albums = Albums(user);
            return number >= 1 && number <= albums.Count ? albums[number - 1] : null;
        }

        /// <summary>The album's pictures, sorted by name; their 1-based position is the picture's number.</summary>
        public List<FileInfo> Pictures(DirectoryInfo album)
        {
            if (album == null || !album.Exists)
                return new List<FileInfo>();
            return album.GetFiles()
                .Where(f => PictureTypes.Contains(f.Extension.ToLowerInvariant()))
                .OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>A picture's file below the root, or null when the path leaves the root or names no picture.</summary>
        public FileInfo Picture(string relativePath)
        {
            string full = Path.GetFullPath(Path.Combine(Root, relativePath));
            if (!full.StartsWith(Root + Path.DirectorySeparatorChar) || !File.Exists(full))
                return null;
            return new FileInfo(full);
        }

        public string RelativePath(FileInfo picture)
        {
            return picture.FullName.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>The picture's bytes, or a copy scaled to at most maxSide pixels on its longer side (JPEG).</summary>
        public static byte[] Read(FileInfo picture, int maxSide)
        {
            if (maxSide <= 0)
                return File.ReadAllBytes(picture.FullName);
            using (var image = Image.FromFile(picture.FullName))
            {
                double scale = Math.Min(1.0, (double)maxSide / Math.Max(image.Width, image.Height));
                int w = Math.Max(1, (int)(image.Width * scale)), h = Math.Max(1, (int)(image.Height * scale));
                using (var small = new Bitmap(w, h))
                using (var g = Graphics.FromImage(small))
                using (var ms = new MemoryStream())
                {
                    g.DrawImage(image, 0, 0, w, h);
                    small.Save(ms, ImageFormat.Jpeg);
                    return ms.ToArray();
                }
            }
        }
    }
}
