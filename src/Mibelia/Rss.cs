using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Mibelia
{
    /// <summary>
    /// An RSS feed read from its XML text: the channel's items with their titles and publication
    /// dates.
    /// </summary>
    [XmlRoot("rss")]
    public class Rss
    {
        [XmlElement("channel")]
        public channel rowNews;

        public Rss()
        {
        }

        public Rss(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                rowNews = ((Rss)new XmlSerializer(typeof(Rss)).Deserialize(reader)).rowNews;
            }
        }

        public class channel
        {
            [XmlElement("item")]
            public List<items> item = new List<items>();
        }

        public class items
        {
            public string title;

            /// <summary>
            /// For example "Mon, 01 Jan 2024 00:00:00 +02:00".
            /// </summary>
            public string pubDate;
        }
    }
}
