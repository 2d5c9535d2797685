/*
 * Tests webProvider for Facebook against the StandIn fixture: login with a wrong and a right
 * password, albums with the Tagged album first, image thumbnails and downloads, and the friends
 * listing, which reports through FriendsProgressChanged and FriendsProgressCompleted events and
 * can be cancelled. Every test that logs in calls LogoutAndWait in finally. The Friends helper
 * attaches its handlers before getFriends runs and removes them afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using WebProviders;
using Xunit;

namespace WebProviders.Tests
{
    [Collection("StandIn")]
    public class FacebookTests
    {
        /// <summary>
        /// This is a field initializer, so StandIn.Provider is called for each test's own instance.
        /// </summary>
        private readonly webProvider facebook = StandIn.Provider(webProvider.ProviderTypes.Facebook);
        private readonly StandIn standIn;

        public FacebookTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void LoginWithAWrongPasswordFailsWithTheServicesFaultCode()
        {
            Assert.False(facebook.Login("alice", "wrong"));
            Assert.False(facebook.Authenticated);
            // A failed login sets AuthFaultCode to the HTTP status, here 401, and leaves Me null.
            Assert.Equal(401, facebook.AuthFaultCode);
            Assert.Null(facebook.Me);
        }

        [Fact]
        public void LoginListsAlbumsWithTheTaggedAlbumImagesAndDownloadsThem()
        {
            try
            {
                Assert.True(facebook.Login("alice", "secret"));
                Assert.Equal("alice", facebook.Me.ID);

                // Tagged (all of alice's photos) comes first; the stand-in pages the albums one by one.
                var albums = facebook.Albums(facebook.Me);
                // Tagged holds all of alice's photos. Its Count is text, "3", and Images returns
                // that many.
                Assert.Equal("Tagged", albums[0].Title);
                Assert.Equal("3", albums[0].Count);
                Assert.Equal(3, facebook.Images(albums[0]).Count);
                Assert.Equal(new[] { "Garden", "Holiday" }, albums.Skip(1).Select(a => a.Title).OrderBy(t => t));
                var holiday = albums.Single(a => a.Title == "Holiday");
                Assert.Equal("2", holiday.Count);
                // The album thumbnail is a URL that must actually download.
                using (var web = new WebClient())
                    Assert.NotEmpty(web.DownloadData(holiday.Thumbnail));

                var images = facebook.Images(holiday);
                Assert.Equal(2, images.Count);
                // Every image thumbnail URL asks for size 180.
                Assert.All(images, i => Assert.EndsWith("size=180", i.Thumbnail));

                var files = facebook.DownloadAll(images);
                Assert.Equal(2, files.Count);
                Assert.All(images, i => Assert.True(i.FullResImage.Exists));
                // The downloaded files are matched to the originals in alice's Holiday folder by
                // size alone. Both lists are sorted, so the order does not matter.
                var originals = Directory.GetFiles(Path.Combine(standIn.Root, "alice", "Holiday")).Select(f => new FileInfo(f).Length);
                Assert.Equal(originals.OrderBy(n => n), files.Select(f => f.Length).OrderBy(n => n));
            }
            finally
            {
                facebook.LogoutAndWait();
            }
            Assert.False(facebook.Authenticated);
            // Once the logout has finished, nothing is left in the Downloads folder.
            Assert.Empty(Helpers.Downloads.GetFiles());
        }

        [Fact]
        public void FriendsAreListedWithTheirPictureAndAlbums()
        {
            try
            {
                Assert.True(facebook.Login("alice", "secret"));
                // Assert.Single both checks that alice has exactly one friend and returns that
                // friend.
                var bob = Assert.Single(Friends());
                Assert.Equal("bob", bob.ID);
                using (var web = new WebClient())
                    Assert.NotEmpty(web.DownloadData(bob.ProfilePicturePath));
                // For a friend, the order of the albums is checked too: Tagged comes first.
                Assert.Equal(new[] { "Tagged", "Snow" }, facebook.Albums(bob).Select(a => a.Title));
            }
            finally
            {
                facebook.LogoutAndWait();
            }
        }

        [Fact]
        public void AFriendsListingCancelledAfterItsLastFriendIsCompletedByALaterOne()
        {
            try
            {
                Assert.True(facebook.Login("alice", "secret"));
                var seen = new ManualResetEvent(false);
                // The first progress change cancels the listing and signals the test.
                webProvider.FriendsProgressChange cancel = u => { facebook.Cancel(); seen.Set(); };
                facebook.FriendsProgressChanged += cancel;
                facebook.getFriends();
                // The 30-second limit keeps the test from hanging if no progress event ever
                // arrives.
                Assert.True(seen.WaitOne(30000));
                // The handler is removed so that the next listing is not cancelled as well.
                facebook.FriendsProgressChanged -= cancel;
                Thread.Sleep(500); // lets the cancelled listing end before the next one takes its place

                // bob is known already: the next listing passes him over and still completes.
                Friends();
            }
            finally
            {
                facebook.LogoutAndWait();
            }
        }

        /// <summary>
        /// Collects one complete friends listing. The handlers are attached before getFriends, so
        /// no early event is missed.
        /// </summary>
        private List<userItem> Friends()
        {
            var listing = new Listing<userItem>();
            webProvider.FriendsProgressChange changed = listing.Add;
            webProvider.FriendsProgressComplete completed = listing.Complete;
            facebook.FriendsProgressChanged += changed;
            facebook.FriendsProgressCompleted += completed;
            try
            {
                facebook.getFriends();
                return listing.Wait();
            }
            finally
            {
                // Removing the handlers in finally keeps a later listing from feeding this
                // Listing, even when Wait throws.
                facebook.FriendsProgressChanged -= changed;
                facebook.FriendsProgressCompleted -= completed;
            }
        }
    }
}
