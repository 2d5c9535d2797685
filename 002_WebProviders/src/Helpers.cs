/*
 * Downloads data over HTTP and stores files in a Downloads folder under the application's base
 * directory. GetBytesFromUrl and HttpGet fetch through TimeoutWebClient with a 60-second timeout
 * and return null once their attempts fail; HttpGet also decodes the bytes to text. getFileName
 * picks a name not yet taken in Downloads, and WriteBytesToFile writes bytes there. Errors are
 * logged through log4net, not thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using log4net;
using log4net.Config;

namespace WebProviders
{
    public class Helpers
    {
        #region Logger
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Built once per process with a trailing separator, so getFileName can append a name
        /// straight onto FullName.
        /// </summary>
        static DirectoryInfo _Downloads = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloads") + Path.DirectorySeparatorChar);
        public static DirectoryInfo Downloads { get { return _Downloads; } }

        internal static FileInfo WriteBytesToFile(string fileName, byte[] content)
        {
            FileInfo file = new FileInfo(Downloads.FullName + Path.DirectorySeparatorChar + fileName);
            FileStream fs = null;
            BinaryWriter w = null;

            try
            {

                // FileMode.Create replaces an existing file of the same name rather than failing.
                fs = new FileStream(file.FullName, System.IO.FileMode.Create);

                // Writer raw data                
                w = new BinaryWriter(fs);
                w.Write(content);

            }
            catch (Exception ex)
            {
                // Failures are only logged and the FileInfo is still returned, so the result does
                // not show whether the bytes were written.
                log.Error("webProvider.WriteBytesToFile(): " + ex.Message);
            }
            finally
            {
                if (fs != null) fs.Close();
                if (w != null) w.Close();
            }

            return file;
        }

        /// <summary>
        /// retry counts attempts from 1: attempts 1 and 2 recurse on failure, while attempt 3 logs
        /// a warning and returns null, so at most three requests are made.
        /// </summary>
        internal static byte[] GetBytesFromUrl(string Url, int retry = 1)
        {
            if (string.IsNullOrEmpty(Url)) return null;
            try
            {
                // 60000 milliseconds, set on each request by TimeoutWebClient.
                using (TimeoutWebClient client = new TimeoutWebClient(60000))
                {
                    return client.DownloadData(Url);
                }
            }
            catch (Exception ex)
            {
                log.DebugFormat("GetBytesFromUrl Failed: {0}, {1}", new object[] { Url, ex.Message });
                if (retry == 3) log.Warn("GetBytesFromUrl: " + ex.Message);

                if (retry < 3)
                    return GetBytesFromUrl(Url, retry: ++retry);

                log.Warn("GetBytesFromUrl to download: " + ex.Message);
            }
            return null;
        }

        public static string HttpGet(string Url, int retry = 1)
        {
            if (string.IsNullOrEmpty(Url)) return null;
            try
            {
                using (TimeoutWebClient client = new TimeoutWebClient(60000))
                {
                    var content = client.DownloadData(Url);
                    using (MemoryStream data = new MemoryStream(content))
                    {
                        using(var reader = new StreamReader(data))
                        {
                            return reader.ReadToEnd();
                        }
                      
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException is retried; a response exists for HTTP error statuses, so the
                // status code can be logged, while timeouts and connection failures retry without
                // it.
                if (ex.Response != null)
                {
                    log.DebugFormat("HttpGet Failed: {0}, Exception => {1}, StatusCode => {2}",
                        new object[] { Url, ex.Message, ((HttpWebResponse)ex.Response).StatusCode });
                }
                if (retry == 3) log.Warn("HttpGet: " + ex.Message);

                if (retry < 3)
                    return HttpGet(Url, retry: ++retry);
            }
            catch (Exception ex)
            {
                // Any other exception returns null at once, with no retry.
                log.ErrorFormat("HttpGet Failed: {0}, {1}", new object[] { Url, ex.Message });
            }
            return null;
        }

        /// <summary>
        /// Returns a bare name, not a path. For photo.jpg with separator _, it returns photo_.jpg
        /// if that file is free; otherwise it returns the first free name in photo_001.jpg,
        /// photo_002.jpg and so on, padded to three digits.
        /// </summary>
        internal static string getFileName(string name, string seperator)
        {
            // With a dash, the unchanged name is tried first, and the suffix search runs only when
            // that name exists.
            if (seperator == "-")
            {
                if (!System.IO.File.Exists(Downloads.FullName + Path.GetFileNameWithoutExtension(name) + Path.GetExtension(name)))
                {
                    return Path.GetFileNameWithoutExtension(name) + Path.GetExtension(name);
                }
                else if(System.IO.File.Exists(Downloads.FullName + Path.GetFileNameWithoutExtension(name) + seperator + Path.GetExtension(name)))
                {
                    int counter = 1;
                    while(System.IO.File.Exists(Downloads.FullName + Path.GetFileNameWithoutExtension(name) + seperator + counter.ToString("000") + Path.GetExtension(name))) {
                        counter++;
                    }

                    return Path.GetFileNameWithoutExtension(name) + seperator + counter.ToString("000") + Path.GetExtension(name);
                }
                else
                {
                    return Path.GetFileNameWithoutExtension(name) + seperator + Path.GetExtension(name);
                }
            }

            if(System.IO.File.Exists(Downloads.FullName + Path.GetFileNameWithoutExtension(name) + seperator + Path.GetExtension(name)))
            {
                int counter = 1;
                while (System.IO.File.Exists(Downloads.FullName + Path.GetFileNameWithoutExtension(name) + seperator + counter.ToString("000") + Path.GetExtension(name)))
                {
                    counter++;
                }

                return Path.GetFileNameWithoutExtension(name) + seperator + counter.ToString("000") + Path.GetExtension(name);
            }

            return Path.GetFileNameWithoutExtension(name) + seperator + Path.GetExtension(name);
        }
    }

    /// <summary>
    /// WebClient offers no timeout setting, so this subclass puts one on each WebRequest it
    /// creates.
    /// </summary>
    public class TimeoutWebClient : WebClient
    {
        private int _timeout;

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        public TimeoutWebClient()
        {
            // -1 matches Timeout.Infinite for WebRequest, so requests made with this constructor
            // never time out.
            _timeout = -1;
        }
        public TimeoutWebClient(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            wr.Timeout = _timeout;
            return wr;
        }
    }
}
