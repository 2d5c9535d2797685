/*
 * Exercises the SmugMug provider from StandIn.Provider: where its plugin assembly and the
 * Downloads folder are, a rejected login and its fault code, a password session that lists albums
 * and images and downloads them, and sessions with an empty password. One test logs in as two
 * users in turn and checks that image ids never repeat and never fall within the album tile
 * numbers. Each session ends with LogoutAndWait inside finally. The full session then expects
 * Authenticated to be false and Downloads to be empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using WebProviders;
using Xunit;

namespace WebProviders.Tests
{
    [Collection("StandIn")]
    public class SmugMugTests
    {
        private readonly webProvider smugmug = StandIn.Provider(webProvider.ProviderTypes.SmugMug);

        public SmugMugTests(StandIn standIn) { }

        [Fact]
        public void PluginIsLoadedFromTheProgramsWebProvidersFolder()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebProviders");
            Assert.Equal(folder, Path.GetDirectoryName(smugmug.GetType().Assembly.Location));
            // TrimEnd drops any trailing separator, so the comparison holds whether or not
            // FullName ends with one.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads"), Helpers.Downloads.FullName.TrimEnd(Path.DirectorySeparatorChar));
            Assert.True(Helpers.Downloads.Exists);
        }

        [Fact]
        public void LoginWithAWrongPasswordFailsWithTheServicesFaultCode()
        {
            Assert.False(smugmug.Login("alice", "wrong"));
            Assert.False(smugmug.Authenticated);
            Assert.Equal(1, smugmug.AuthFaultCode);
            Assert.Null(smugmug.Me);
        }

        [Fact]
        public void PasswordLoginListsAlbumsImagesAndDownloadsThem()
        {
            try
            {
                Assert.True(smugmug.Login("alice", "secret"));
                Assert.Equal("alice", smugmug.Me.ID);

                var albums = smugmug.Albums(smugmug.Me).OrderBy(a => a.Title).ToList();
                Assert.Equal(new[] { "Garden", "Holiday" }, albums.Select(a => a.Title));
                Assert.Equal("2", albums[1].Count);
                using (var web = new WebClient())
                    Assert.NotEmpty(web.DownloadData(albums[1].Thumbnail));

                var images = smugmug.Images(albums[1]);
                Assert.Equal(new[] { "beach.jpg", "sea.png" }, images.Select(i => i.Name).OrderBy(n => n));
                Assert.True(albums[1].isLoaded);
                Assert.All(images, i => Assert.Contains("size=tiny", i.Thumbnail));

                var files = smugmug.DownloadAll(images);
                Assert.Equal(2, files.Count);
                // Each file sits directly in Downloads, compared with the same trailing-separator
                // trim as the plugin test.
                Assert.All(files, f => Assert.Equal(Helpers.Downloads.FullName.TrimEnd(Path.DirectorySeparatorChar), f.DirectoryName));
                Assert.All(images, i => Assert.True(i.FullResImage.Exists));
            }
            finally
            {
                smugmug.LogoutAndWait();
            }
            Assert.False(smugmug.Authenticated);
            Assert.Empty(Helpers.Downloads.GetFiles());
        }

        /// <summary>
        /// The kiosk matches picks by image id and saves thumbnails as downloads\&lt;id&gt;.png beside the
        /// album tiles downloads\&lt;n&gt;.png, n counting the listed albums from 1.
        /// </summary>
        [Fact]
        public void ImageIdsAreUniqueAcrossAlbumsAndUsersAndNoAlbumsNumber()
        {
            var ids = new List<string>();
            int albumCount = 0;
            foreach (string user in new[] { "alice", "bob" })
            {
                try
                {
                    // An empty password is accepted for both users here, as in the anonymous login
                    // test below.
                    Assert.True(smugmug.Login(user, ""));
                    var albums = smugmug.Albums(smugmug.Me);
                    // Keeping the larger count gives the highest tile number any user's albums
                    // use; if alice lists 2 albums and bob 1, albumCount is 2 and no id may be 1
                    // or 2.
                    albumCount = Math.Max(albumCount, albums.Count);
                    // Ids from both users go into one list, so a duplicate across users lowers the
                    // distinct count checked below.
                    ids.AddRange(albums.SelectMany(a => smugmug.Images(a)).Select(i => i.ID));
                }
                finally
                {
                    smugmug.LogoutAndWait();
                }
            }
            Assert.Equal(4, ids.Distinct().Count());
            // int.Parse also requires every id to be numeric; a non-numeric id makes the test
            // throw.
            Assert.DoesNotContain(ids, id => int.Parse(id) <= albumCount);
        }

        [Fact]
        public void AnonymousLoginListsTheNamedUsersAlbums()
        {
            try
            {
                Assert.True(smugmug.Login("bob", ""));
                var albums = smugmug.Albums(smugmug.Me);
                // Assert.Single fails unless bob has exactly one album, and returns that album for
                // the title check.
                Assert.Equal("Snow", Assert.Single(albums).Title);
                Assert.Equal("hill.jpg", Assert.Single(smugmug.Images(albums[0])).Name);
            }
            finally
            {
                smugmug.LogoutAndWait();
            }
        }
    }
}
