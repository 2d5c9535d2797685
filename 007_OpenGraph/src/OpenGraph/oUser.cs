namespace OpenGraph
{
    /// <summary>
    /// Class representing a Facebook user.
    /// </summary>
    public class oUser
    {
        /// <summary>
        /// Facebook user id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// User's full name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// User's first name
        /// </summary>
        public string first_name { get; set; }

        /// <summary>
        /// Their last name
        /// </summary>
        public string last_name { get; set; }

        /// <summary>
        /// Location of the user's profile photo. Should already be an Url.
        /// </summary>
        public string profile_picture { get; set; }

    } // end oUser
} // end namespace OpenGraph
