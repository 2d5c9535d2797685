// Stand-in for Google's GData .NET client (Google.GData.Extensions): an entry's media:group with its
// media:content and media:thumbnail elements, whose XML attributes are read by name.
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Google.GData.Extensions
{
    public class MediaElement
    {
        /// <summary>The element's XML attributes by name (e.g. "url"); a missing one reads as null.</summary>
        public Hashtable Attributes { get; private set; }

        internal MediaElement(XElement element)
        {
            Attributes = new Hashtable();
            foreach (XAttribute a in element.Attributes())
                Attributes[a.Name.LocalName] = a.Value;
        }
    }

    public class MediaGroup
    {
        public static readonly XNamespace Namespace = "http://search.yahoo.com/mrss/";

        /// <summary>The first media:content, or null when there is none.</summary>
        public MediaElement Content { get; private set; }
        /// <summary>The media:thumbnail elements in the order the feed lists them.</summary>
        public List<MediaElement> Thumbnails { get; private set; }

        /// <summary>Reads a media:group element; null gives an empty group.</summary>
        internal MediaGroup(XElement group)
        {
            Thumbnails = new List<MediaElement>();
            if (group == null)
                return;
            XElement content = group.Element(Namespace + "content");
            if (content != null)
                Content = new MediaElement(content);
            foreach (XElement thumbnail in group.Elements(Namespace + "thumbnail"))
                Thumbnails.Add(new MediaElement(thumbnail));
        }
    }
}
