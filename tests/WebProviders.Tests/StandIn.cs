/*
 * Runs a local album server over generated picture folders and rewrites the program's appSettings
 * so the SmugMug, Picasa and Facebook URLs point at it; xUnit shares one StandIn across the
 * StandIn collection and disposes it at the end. The ProviderListings extensions turn a provider's
 * event-driven listing or download into a blocking call: they hook a Listing to the progress,
 * completion and error events, start the work, wait for completion and unhook again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using WebAlbumServer;
using WebProviders;
using Xunit;

namespace WebProviders.Tests
{
    /// <summary>
    /// Starts the stand-in server on a free loopback port over a folder of generated albums, and
    /// points the plug-ins at it through the test host's config file.
    /// alice (password "secret", friend bob): Garden (rose.jpg), Holiday (beach.jpg, sea.png);
    /// bob (password "hunter2", friend alice): Snow (hill.jpg).
    /// </summary>
    public class StandIn : IDisposable
    {
        public AlbumServer Server { get; private set; }
        public string Root { get; private set; }

        /// <summary>
        /// The order matters: the pictures exist before the server starts, and the settings are
        /// written last because they need the server's BaseUrl and port.
        /// </summary>
        public StandIn()
        {
            Root = Path.Combine(Path.GetTempPath(), "webalbums-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Root).FullName, "users.txt"), "alice secret bob\nbob hunter2 alice\n");
            Picture("alice/Garden/rose.jpg", 300, 200, ImageFormat.Jpeg);
            Picture("alice/Holiday/beach.jpg", 640, 480, ImageFormat.Jpeg);
            Picture("alice/Holiday/sea.png", 480, 640, ImageFormat.Png);
            Picture("bob/Snow/hill.jpg", 200, 200, ImageFormat.Jpeg);

            // Binding port 0 lets the system choose a free loopback port; the listener is stopped
            // straight away so the album server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new AlbumServer(Root, port);
            Server.Start();

            Settings(new Dictionary<string, string>
            {
                { "SmugMugBaseUrl", Server.BaseUrl + "smugmug/api/json/1.2.2/" },
                { "SmugMugAlbumThumbnailUrl", Server.BaseUrl + "smugmug/{0}/photos/random.mg?AlbumID={1}&Size=Thumb&AlbumKey={2}&rand={3}" },
                { "PicasaLoginUrl", Server.BaseUrl + "picasa/accounts/ClientLogin" },
                { "PicasaFeedUrl", Server.BaseUrl + "picasa/data/feed/api/" },
                { "FacebookGraphUrl", Server.BaseUrl + "facebook/graph/" },
                { "FacebookApiUrl", Server.BaseUrl + "facebook/api/" },
                { "FacebookWwwUrl", Server.BaseUrl + "facebook/www/" },
            });
        }

        /// <summary>
        /// Writes settings into the program's config file (appSettings) and reloads it; the port is
        /// only known now, so they can't stand in the test's own config file.
        /// </summary>
        private static void Settings(Dictionary<string, string> values)
        {
            // Mono swaps in System.Web's config system, which reads only machine.config outside a
            // web site, as soon as a plug-in calls HttpUtility: let that happen now, then put the
            // program's own config system back and make it read the file again.
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // When the runtime has no such private field, system stays null and the restore step
            // below is skipped.
            object system = field?.GetValue(null);
            // Called only for its side effect, so the swap happens here rather than in the middle
            // of a test.
            System.Web.HttpUtility.UrlEncode(" ");
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (var value in values)
            {
                // Removing first leaves each key with only the new value, whether or not the
                // config file already had it.
                config.AppSettings.Settings.Remove(value.Key);
                config.AppSettings.Settings.Add(value.Key, value.Value);
            }
            config.Save();
            // Without the refresh, ConfigurationManager.AppSettings would keep serving values
            // cached before the save.
            ConfigurationManager.RefreshSection("appSettings");
            if (system != null)
            {
                field.SetValue(null, system);
                system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
            }
            // Fails the fixture's construction if the first setting can't be read back through
            // ConfigurationManager.
            Assert.Equal(values.First().Value, ConfigurationManager.AppSettings[values.First().Key]);
        }

        private void Picture(string path, int width, int height, ImageFormat format)
        {
            string file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            {
                // The colour follows the size, so pictures of different sizes differ: 640 x 480
                // gives RGB (128, 224, 120).
                g.Clear(Color.FromArgb(width % 256, height % 256, 120));
                bmp.Save(file, format);
            }
        }

        public static webProvider Provider(webProvider.ProviderTypes type)
        {
            // Single throws unless exactly one registered provider has the type.
            return webProviders.Instance.Single(p => p.ProviderType == type);
        }

        public void Dispose()
        {
            Server.Dispose();
            // Errors while deleting are ignored so cleanup can't fail the run.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// Test classes join this shared fixture with [Collection("StandIn")]; the name must match.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn> { }

    /// <summary>Collects what a provider's listing raises until its Completed event (or an error).</summary>
    public class Listing<T>
    {
        public readonly List<T> Items = new List<T>();
        /// <summary>
        /// A ManualResetEvent stays set once signalled, so a completion raised before Wait is
        /// called, even during the starting call itself, is not lost.
        /// </summary>
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        /// <summary>
        /// Locked because the provider may raise item events from another thread.
        /// </summary>
        public void Add(T item) { lock (Items) Items.Add(item); }
        public void Complete() { _done.Set(); }

        public List<T> Wait()
        {
            // Waits at most 30 seconds; the list is returned as collected, so after an error it
            // can be partial or empty.
            Assert.True(_done.WaitOne(30000), "the listing never completed");
            return Items;
        }
    }

    public static class ProviderListings
    {
        public static List<albumItem> Albums(this webProvider provider, userItem user)
        {
            var listing = new Listing<albumItem>();
            webProvider.AlbumProgressChange changed = listing.Add;
            webProvider.AlbumProgressComplete completed = listing.Complete;
            // The error event also ends the wait, so a failing listing returns what it had instead
            // of timing out.
            webProvider.anErrorWasEncountered failed = listing.Complete;
            provider.AlbumProgressChanged += changed;
            provider.AlbumProgressCompleted += completed;
            provider.AnErrorWasEncountered += failed;
            try
            {
                provider.getAlbums(user);
                return listing.Wait();
            }
            finally
            {
                // Unhooked in finally, even when the wait fails, so a later listing on the same
                // provider doesn't also feed this one.
                provider.AlbumProgressChanged -= changed;
                provider.AlbumProgressCompleted -= completed;
                provider.AnErrorWasEncountered -= failed;
            }
        }

        public static List<imageItem> Images(this webProvider provider, albumItem album)
        {
            var listing = new Listing<imageItem>();
            webProvider.ImageProgressChange changed = listing.Add;
            webProvider.ImageProgressComplete completed = listing.Complete;
            webProvider.anErrorWasEncountered failed = listing.Complete;
            provider.ImageProgressChanged += changed;
            provider.ImageProgressCompleted += completed;
            provider.AnErrorWasEncountered += failed;
            try
            {
                provider.getImages(album);
                return listing.Wait();
            }
            finally
            {
                provider.ImageProgressChanged -= changed;
                provider.ImageProgressCompleted -= completed;
                provider.AnErrorWasEncountered -= failed;
            }
        }

        /// <summary>Downloads the images and gives back the files reported, in order.</summary>
        public static List<FileInfo> DownloadAll(this webProvider provider, List<imageItem> images)
        {
            var listing = new Listing<FileInfo>();
            // Only the file is kept; current and total are dropped, and files stay in the order
            // the events arrived.
            webProvider.downloadProgressChanged changed = (file, current, total) => listing.Add(file);
            webProvider.downloadComplete completed = listing.Complete;
            provider.DownloadProgressChanged += changed;
            provider.DownloadComplete += completed;
            try
            {
                provider.Download(images);
                return listing.Wait();
            }
            finally
            {
                provider.DownloadProgressChanged -= changed;
                provider.DownloadComplete -= completed;
            }
        }

        /// <summary>Logs out and waits for the pool to empty the Downloads folder.</summary>
        public static void LogoutAndWait(this webProvider provider)
        {
            provider.Logout();
            // Polls up to 100 times at 100 ms, about 10 seconds, then returns even if files
            // remain.
            for (int i = 0; i < 100 && Helpers.Downloads.GetFiles().Length > 0; i++)
                Thread.Sleep(100);
        }
    }
}
