/*
 * Loads the Hyvatieto text asset from Resources at Start, parses it with Rss, and keeps the parsed
 * items in the public debugItemsHyva list.
 */
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Mibelia
{
  public class RssReader : MonoBehaviour
  {
    public List<Rss.items> debugItemsHyva = null;
    public List<Rss.items> debugItemsPyhat = null;

    void Start()
    {
      var textFile = (TextAsset)Resources.Load("DataFiles/Hyvatieto");
      var newsItems = new Rss(textFile.text);
      debugItemsHyva = newsItems.rowNews.item;
    }

    void Update()
    {

    }
  }
}
