/*
 * Holds permission names as string constants, sorted into three nested static classes by kind:
 * data reads, page management and publishing. Each constant's value is spelled exactly like its
 * identifier, so code in the same assembly can name a permission through a compiler-checked member
 * instead of a bare literal. Nothing here combines or checks the names; callers pick and join
 * whichever they need.
 */
using System.Web;
using System.Security.Cryptography;

using Newtonsoft.Json;

using Amib.Threading;


namespace OpenGraph {
    #region Enums
    /// <summary>
    /// Enumeration containing all the permissions usable by your application.
    /// </summary>
    public static class Permissions {
        /// <summary>
        /// Read permissions. Because the members are const, their values are copied into every use
        /// at compile time, so changing a string takes effect only once the code that uses it is
        /// rebuilt.
        /// </summary>
        internal static class Data {
            /// <summary>
            /// These first six names stand alone, with no friends_ counterpart.
            /// </summary>
            internal const string email = "email";
            internal const string read_insights = "read_insights";
            internal const string read_stream = "read_stream";
            internal const string read_mailbox = "read_mailbox";
            internal const string ads_management = "ads_management";
            internal const string xmpp_login = "xmpp_login";

            /// <summary>
            /// Every user_ name in this block is directly followed by a friends_ name with the same
            /// suffix, e.g. user_birthday then friends_birthday. Adding one side alone breaks the
            /// pairing the block keeps throughout.
            /// </summary>
            internal const string user_about_me = "user_about_me";
            internal const string friends_about_me = "friends_about_me";
            internal const string user_activities = "user_activities";
            internal const string friends_activities = "friends_activities";
            internal const string user_birthday = "user_birthday";
            internal const string friends_birthday = "friends_birthday";
            internal const string user_education_history = "user_education_history";
            internal const string friends_education_history = "friends_education_history";
            internal const string user_events = "user_events";
            internal const string friends_events = "friends_events";
            internal const string user_groups = "user_groups";
            internal const string friends_groups = "friends_groups";
            internal const string user_hometown = "user_hometown";
            internal const string friends_hometown = "friends_hometown";
            internal const string user_interests = "user_interests";
            internal const string friends_interests = "friends_interests";
            internal const string user_likes = "user_likes";
            internal const string friends_likes = "friends_likes";
            internal const string user_location = "user_location";
            internal const string friends_location = "friends_location";
            internal const string user_notes = "user_notes";
            internal const string friends_notes = "friends_notes";
            internal const string user_online_presence = "user_online_presence";
            internal const string friends_online_presence = "friends_online_presence";
            internal const string user_photo_video_tags = "user_photo_video_tags";
            internal const string friends_photo_video_tags = "friends_photo_video_tags";
            internal const string user_photos = "user_photos";
            internal const string friends_photos = "friends_photos";
            internal const string user_relationships = "user_relationships";
            internal const string friends_relationships = "friends_relationships";
            internal const string user_religion_politics = "user_religion_politics";
            internal const string friends_religion_politics = "friends_religion_politics";
            internal const string user_status = "user_status";
            internal const string friends_status = "friends_status";
            internal const string user_videos = "user_videos";
            internal const string friends_videos = "friends_videos";
            internal const string user_website = "user_website";
            internal const string friends_website = "friends_website";
            internal const string user_work_history = "user_work_history";
            internal const string friends_work_history = "friends_work_history";

            /// <summary>
            /// Two more read names, placed after the paired block and likewise without a friends_
            /// form.
            /// </summary>
            internal const string read_friendlists = "read_friendlists";
            internal const string read_requests = "read_requests";
        }

        /// <summary>
        /// Holds a single name for page management, kept apart from the data reads.
        /// </summary>
        internal static class Page {
            internal const string manage_pages = "manage_pages";
        }

        /// <summary>
        /// Names grouped as publishing, separate from the reads in Data. The values are plain
        /// strings, so a misspelled value would still compile and would only show up where the
        /// string is finally used.
        /// </summary>
        internal static class Publishing {
            internal const string publish_stream = "publish_stream";
            internal const string create_event = "create_event";
            internal const string rsvp_event = "rsvp_event";
            internal const string sms = "sms";
            internal const string offline_access = "offline_access";
        }
    }
    #endregion
}
