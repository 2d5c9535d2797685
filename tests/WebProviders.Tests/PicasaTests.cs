/*
 * Exercises the Picasa provider from StandIn.Provider with the StandIn fixture shared through the
 * xUnit collection: a rejected login, then a full session that logs in, lists albums, lists and
 * reloads one album's images, and downloads them. Downloaded bytes are compared with the matching
 * file under the fixture's Root. The session ends with LogoutAndWait in a finally block, after
 * which the test expects Authenticated to be false and the Downloads folder to be empty.
 */
using System.IO;
using System.Linq;
using System.Net;
using WebProviders;
using Xunit;

namespace WebProviders.Tests
{
    [Collection("StandIn")]
    public class PicasaTests
    {
        private readonly webProvider picasa = StandIn.Provider(webProvider.ProviderTypes.Picasa);
        private readonly StandIn standIn;

        public PicasaTests(StandIn standIn) { this.standIn = standIn; }

        [Fact]
        public void LoginWithAWrongPasswordFails()
        {
            Assert.False(picasa.Login("alice", "wrong"));
            Assert.False(picasa.Authenticated);
            Assert.Null(picasa.Me);
        }

        [Fact]
        public void LoginListsAlbumsImagesAndDownloadsThem()
        {
            try
            {
                Assert.True(picasa.Login("alice", "secret"));
                Assert.Equal("alice", picasa.Me.ID);

                // Sorting by title makes albums[1] the Holiday album whatever order the provider
                // returns them in.
                var albums = picasa.Albums(picasa.Me).OrderBy(a => a.Title).ToList();
                Assert.Equal(new[] { "Garden", "Holiday" }, albums.Select(a => a.Title));
                Assert.Equal("2", albums[1].Count);
                using (var web = new WebClient())
                    Assert.NotEmpty(web.DownloadData(albums[1].Thumbnail));

                var images = picasa.Images(albums[1]).OrderBy(i => i.Name).ToList();
                Assert.Equal(new[] { "beach.jpg", "sea.png" }, images.Select(i => i.Name));
                Assert.True(albums[1].isLoaded);
                // An album whose load was cut short is read again without keeping the first pass.
                albums[1].isLoaded = false;
                Assert.Equal(2, picasa.Images(albums[1]).Count);
                // Two entries rather than four shows that the second pass replaced the album's
                // image list instead of appending to it.
                Assert.Equal(2, albums[1].Images.Count);
                // The largest of the listed thumbnails, and the full-size address capped at 4096 pixels.
                Assert.Contains("/s288/", images[0].Thumbnail);
                Assert.EndsWith("/photos/alice/Holiday/beach.jpg?imgmax=4096", images[0].Original);

                var files = picasa.DownloadAll(images);
                Assert.Equal(2, files.Count);
                Assert.Equal(File.ReadAllBytes(Path.Combine(standIn.Root, "alice/Holiday/beach.jpg")), File.ReadAllBytes(images[0].FullResImage.FullName));
            }
            finally
            {
                // Logging out in finally runs even when an assertion above fails, so the provider
                // is not left signed in.
                picasa.LogoutAndWait();
            }
            Assert.False(picasa.Authenticated);
            // Logout is expected to leave no files behind in the Downloads folder.
            Assert.Empty(Helpers.Downloads.GetFiles());
        }
    }
}
