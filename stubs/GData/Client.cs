// Stand-in for Google's GData .NET client (Google.GData.Client): the parts the Picasa plug-in uses,
// an Atom text element and the exception a refused login raises.
using System;

namespace Google.GData.Client
{
    /// <summary>Raised when the login service refuses the user name and password.</summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }

    /// <summary>An Atom text element such as an entry's title.</summary>
    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }
}
