/*
 * Logs in to a web photo provider chosen by name on the command line, prints the user's albums and
 * the first album's images, downloads those images and logs out. Each step (getAlbums, getImages,
 * Download) reports through events: the program adds handlers, starts the step and blocks on one
 * shared event until a completion or error handler signals it or the timeout passes. Exit codes
 * are 1 for bad usage, 2 for no provider of that type, 3 for a refused login and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WebProviders;

namespace WebAlbums
{
    /// <summary>
    /// Does what the kiosk's LoadFromWebSite does with a provider: picks it by type, logs in, lists
    /// the user's albums and the first album's images, downloads them and logs out.
    /// Usage: WebAlbums.exe &lt;provider&gt; &lt;user&gt; [password]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: WebAlbums.exe <provider> <user> [password]   providers: " + string.Join(", ", Enum.GetNames(typeof(webProvider.ProviderTypes))));
                return 1;
            }
            // The name is matched case-insensitively, so "picasa" works; an unknown name makes
            // Enum.Parse throw rather than return an exit code.
            webProvider.ProviderTypes type = (webProvider.ProviderTypes)Enum.Parse(typeof(webProvider.ProviderTypes), args[0], true);
            webProvider provider = webProviders.Instance.FirstOrDefault(p => p.ProviderType == type);
            if (provider == null)
            {
                Console.WriteLine("No plug-in for {0} in the WebProviders folder.", type);
                return 2;
            }

            // Without a third argument the password is an empty string.
            if (!provider.Login(args[1], args.Length > 2 ? args[2] : ""))
            {
                Console.WriteLine("Login failed, fault code {0}.", provider.AuthFaultCode);
                return 3;
            }
            Console.WriteLine("Logged in to {0} as {1}.", type, provider.Me.FullName);

            var albums = new List<albumItem>();
            // An AutoResetEvent resets after releasing one WaitOne, so this one event serves all
            // three waits; the handlers stay subscribed, so the error handler also ends the later
            // waits.
            var done = new AutoResetEvent(false);
            provider.AlbumProgressChanged += a => { lock (albums) albums.Add(a); };
            provider.AlbumProgressCompleted += () => done.Set();
            provider.AnErrorWasEncountered += () => done.Set();
            provider.getAlbums(provider.Me);
            // On timeout WaitOne returns false, and the program goes on with whatever albums have
            // arrived.
            done.WaitOne(60000);
            foreach (albumItem a in albums)
                Console.WriteLine("Album {0}: {1} ({2} pictures, updated {3})", a.ID, a.Title, a.Count, a.LastModified);

            if (albums.Count > 0)
            {
                var images = new List<imageItem>();
                provider.ImageProgressChanged += i => { lock (images) images.Add(i); };
                provider.ImageProgressCompleted += () => done.Set();
                provider.getImages(albums[0]);
                done.WaitOne(60000);
                foreach (imageItem i in images)
                    Console.WriteLine("Image {0}: {1}  thumbnail {2}", i.ID, i.Name, i.Thumbnail);

                provider.DownloadProgressChanged += (file, current, total) => Console.WriteLine("Downloaded {0} of {1}: {2}", current, total + 1, file.FullName);
                provider.DownloadComplete += () => done.Set();
                provider.Download(images);
                done.WaitOne(120000);
            }

            provider.Logout();
            Console.WriteLine("Logged out.");
            return 0;
        }
    }
}
