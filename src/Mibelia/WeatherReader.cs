/*
 * Provides weather data from two public sources. Current conditions come from OpenWeatherMap as
 * JSON in a coroutine and are cached in latestOwsResponse. A point forecast comes from the FMI WFS
 * service as XML and is parsed into weatherTimePoints. GetCurrentWeatherOws returns the cached
 * reply and starts a fetch when none exists or it is over two hours old, so callers get null until
 * the first reply lands. GetCurrentWeather loads the forecast on demand and returns the first
 * entry not yet past. Both URL builders record the place in latestFetchPlace, which the forecast
 * parser copies into each time point.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Xml.Serialization;

namespace Mibelia
{
  /// <summary>
  /// One forecast step: latitude, longitude and Unix time come from a positions row, temperature
  /// and wind speed from the matching value row; time holds dateTime as a current-culture string.
  /// </summary>
  [Serializable]
  public class WeatherTimePoint
  {
    public string locationName;
    public long unixTime;
    public DateTime dateTime;
    public string time;
    public float temperature;
    public float windSpeed;
    public float gpsLatitude;
    public float gpsLongitude;
  }

  /// <summary>
  /// Deserialized by Newtonsoft with field names equal to the JSON keys; dateTime is not in the
  /// reply and is filled by ReadOwsUrl from dt.
  /// </summary>
  [Serializable]
  public class OpenWeatherMapResponse
  {
    public OwsCoord coord;
    public OwsWeather[] weather;
    public OwsMain main;
    public float visibility;
    public OwsWind wind;
    public OwsClouds clouds;
    public double dt;
    public OwsSys sys;
    public int timezone;
    public int id;
    public string name;
    public int cod;
    public DateTime dateTime;
  }

  [Serializable]
  public class OwsCoord
  {
    public float lat;
    public float lon;
  }

  public class WeatherReader : MonoBehaviour
  {
    public static WeatherReader instance;
    /// <summary>
    /// Used by GetCurrentWeather with its place fixed in the string, so it follows neither
    /// FetchFmiUrlForPlace nor the configured town. The parameters list gives temperature then wind
    /// speed, the column order the parser reads.
    /// </summary>
    private string fetchUrl = "http://opendata.fmi.fi/wfs?service=WFS&version=2.0.0&request=getFeature&storedquery_id=fmi::forecast::harmonie::surface::point::multipointcoverage&place=kumpula&parameters=temperature,windspeedms&";
    /// <summary>
    /// Filled by ReadFmiUrlDataMultiPoint and cleared by GetCurrentWeather once every entry lies in
    /// the past.
    /// </summary>
    public List<WeatherTimePoint> weatherTimePoints;
    public string latestFetchPlace; // In responses we want to know the actual Place this data is for
    // Not serialized, so it stays null until a reply comes, as GetCurrentWeatherOws expects.
    [NonSerialized] public OpenWeatherMapResponse latestOwsResponse;

    private void Awake()
    {
      // The first instance is kept and survives scene loads; a duplicate destroys only this
      // component, leaving its GameObject in place.
      if (instance == null)
      {
        instance = this;
        DontDestroyOnLoad(gameObject);
      }
      else if (instance != this)
      {
        Destroy(this);
        return;
      }
    }

    // Start is called before the first frame update
    void Start()
    {
      // The fetch starts here only if JSONHandler already exists; otherwise the first
      // GetCurrentWeatherOws call starts it.
      if (JSONHandler.instance != null)
      {
        StartCoroutine(ReadOwsUrl(FetchOwsUrlForPlace(
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherTown,
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherCountry,
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherLanguage)));
      }
    }

    public OpenWeatherMapResponse GetCurrentWeatherOws()
    {
      // Each call made while no reply has arrived starts another request and returns null, so
      // callers must ask again later.
      if (latestOwsResponse == null)
      {
        StartCoroutine(ReadOwsUrl(FetchOwsUrlForPlace(
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherTown,
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherCountry,
          JSONHandler.instance.currentConfig.AdditionalSettings.weatherLanguage)));
        return null;
      }
      else
      {
        // Refresh if 2 hours old
        if (latestOwsResponse.dateTime.AddHours(2) < DateTime.UtcNow){
          // Age is measured from the reply's own dt time, not from when it was fetched. The stale
          // reply is still returned while the new request runs, and each call starts another
          // request until a reply with a newer dt arrives.
          StartCoroutine(ReadOwsUrl(FetchOwsUrlForPlace(
            JSONHandler.instance.currentConfig.AdditionalSettings.weatherTown,
            JSONHandler.instance.currentConfig.AdditionalSettings.weatherCountry,
            JSONHandler.instance.currentConfig.AdditionalSettings.weatherLanguage)));
          return latestOwsResponse;
        }
        else
        {
          return latestOwsResponse;
        }
      }
    }
    
    /// <summary>
    /// Builds the current-weather query in metric units. A null town falls back to Helsinki and
    /// overrides country with fi, but an empty town is used as it is. An empty country drops the
    /// country part and an empty language drops lang. For example, town Oulu, empty country and
    /// language fi give q=Oulu with lang=fi.
    /// </summary>
    string FetchOwsUrlForPlace(string town, string country, string language = null)
    {
      if (town == null)
      {
        town = "Helsinki";
        country = "fi";
      }

      // Recorded before the URL is returned, so it names the requested town even if the request
      // later fails.
      latestFetchPlace = town;

      if (country == null || country.Length == 0)
      {
        if (language == null || language.Length == 0)
        {
          // no language
          return $"https://api.openweathermap.org/data/2.5/weather?q={town}&APPID=YOUR_OPENWEATHERMAP_APP_ID&units=metric";
        }
        else
        {
          // language
          return $"https://api.openweathermap.org/data/2.5/weather?q={town}&APPID=YOUR_OPENWEATHERMAP_APP_ID&units=metric&lang={language}";
        }
      }

      if (language == null || language.Length == 0)
      {
        // no language
        return $"https://api.openweathermap.org/data/2.5/weather?q={town},{country}&APPID=YOUR_OPENWEATHERMAP_APP_ID&units=metric";
      }
      else
      {
        // language
        return $"https://api.openweathermap.org/data/2.5/weather?q={town},{country}&APPID=YOUR_OPENWEATHERMAP_APP_ID&units=metric&lang={language}";
      }
    }

    IEnumerator ReadOwsUrl(string url)
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
      {
        yield return webRequest.SendWebRequest();

        // Used only to label log lines with the last path segment, the part that starts with
        // weather?q=.
        string[] pages = url.Split('/');
        int page = pages.Length - 1;

        switch (webRequest.result)
        {
          // Failed requests only log, and latestOwsResponse keeps its earlier value.
          case UnityWebRequest.Result.ConnectionError:
          case UnityWebRequest.Result.DataProcessingError:
            Debug.LogError(pages[page] + ": Error: " + webRequest.error);
            break;
          case UnityWebRequest.Result.ProtocolError:
            Debug.LogError(pages[page] + ": HTTP Error: " + webRequest.error);
            break;
          case UnityWebRequest.Result.Success:
            var owsResponse = JsonConvert.DeserializeObject<OpenWeatherMapResponse>(webRequest.downloadHandler.text);

            latestOwsResponse = owsResponse;
            // dt is Unix seconds, so dateTime is a UTC time that GetCurrentWeatherOws compares
            // with DateTime.UtcNow.
            latestOwsResponse.dateTime = UnixTimeStampToDateTime(owsResponse.dt);
            break;
        }
      }
    }
    
    public WeatherTimePoint GetCurrentWeather()
    {
      // With an empty list the forecast is loaded synchronously, so this call waits for the
      // download. The first entry is then returned even if its time has passed.
      if (weatherTimePoints == null || weatherTimePoints.Count == 0)
      {
        ReadFmiUrlDataMultiPoint(fetchUrl);
        if (weatherTimePoints == null || weatherTimePoints.Count == 0)
        {
          return null;
        }
        return weatherTimePoints[0];
      }
      else
      {
        for (int i = 0; i < weatherTimePoints.Count; i++)
        {
          // Returns the first entry in list order whose time is now or later; with steps at 12:00,
          // 13:00 and 14:00 UTC and the clock at 12:30, the 13:00 entry is returned.
          if (DateTime.UtcNow > weatherTimePoints[i].dateTime)
          {
            // passed
            continue;
          }
          else
          {
            return weatherTimePoints[i];
          }
        }

        // None of the weathermoments where suitable, clear the list
        weatherTimePoints.Clear();
        // With the list cleared, the next call downloads a fresh forecast.
        return null;
      }
    }

    /// <summary>
    /// Builds the same multipoint query as fetchUrl for a given place, turning null into Helsinki
    /// and recording it in latestFetchPlace.
    /// </summary>
    string FetchFmiUrlForPlace(string place)
    {
      if (place == null)
      {
        place = "Helsinki";
      }
      latestFetchPlace = place;

      // Multipointcoverage: location data + all available next time<>value pairs
      return $"http://opendata.fmi.fi/wfs?service=WFS&version=2.0.0&request=getFeature&storedquery_id=fmi::forecast::harmonie::surface::point::multipointcoverage&place={place}&parameters=temperature,windspeedms&";
    }

    /// <summary>
    /// Walks the multipoint coverage XML by element names down to two text blocks: the positions
    /// block and the value block. It splits each into rows of space-separated numbers and pairs row
    /// i of one with row i of the other into one WeatherTimePoint. Each search loop keeps the last
    /// child whose name matches.
    /// </summary>
    void ReadFmiUrlDataMultiPoint(string url)
    {
      XmlTextReader textReader;
      XmlDocument doc;
      XmlNode forecastRoot = null;
      XmlNode eventPositions = null;
      XmlNode valueData = null;
      List<List<string>> rowPositionsList = new List<List<string>>();
      List<List<string>> rowValuesList = new List<List<string>>();

      textReader = new XmlTextReader(url);
      // A response that carries a DTD makes Load throw instead of processing it.
      textReader.DtdProcessing = DtdProcessing.Prohibit;
      doc = new XmlDocument();
      doc.Load(textReader);

      if (doc != null)
      {
        Debug.Log($"Document fetched");

        /*
         * Structure:
         * wfs:FeatureCollection
          * wfs:member
           * omso:GridSeriesObservation
            * om:result
             * gmlcov:MultiPointCoverage
              * gml:domainSet
               * gmlcov:SimpleMultiPoint
                 * gmlcov:positions
              * gml:rangeSet
               * gml:DataBlock
                 * gml:doubleOrNilReasonTupleList
         */

        // FeatureCollection
        for (int i = 0; i < doc.ChildNodes.Count; i++)
        {
          if (doc.ChildNodes[i].Name == "wfs:FeatureCollection")
          {
            forecastRoot = doc.ChildNodes[i];
          }
        }

        // Results
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // member
          if (forecastRoot.ChildNodes[i].Name == "wfs:member")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // GridSeriesObservation
          if (forecastRoot.ChildNodes[i].Name == "omso:GridSeriesObservation")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // result
          if (forecastRoot.ChildNodes[i].Name == "om:result")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // MultiPointCoverage
          if (forecastRoot.ChildNodes[i].Name == "gmlcov:MultiPointCoverage")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // domainSet
          if (forecastRoot.ChildNodes[i].Name == "gml:domainSet")
          {
            eventPositions = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < eventPositions.ChildNodes.Count; i++)
        {
          // SimpleMultiPoint
          if (eventPositions.ChildNodes[i].Name == "gmlcov:SimpleMultiPoint")
          {
            eventPositions = eventPositions.ChildNodes[i];
          }
        }
        for (int i = 0; i < eventPositions.ChildNodes.Count; i++)
        {
          // positions
          // Every n rows: latitude longitude unixTimestamp
          if (eventPositions.ChildNodes[i].Name == "gmlcov:positions")
          {
            Debug.Log($"Position data found");

            eventPositions = eventPositions.ChildNodes[i];

            // regex can not be used on Webgl, ect
            string[] rows = eventPositions.InnerText.Split('\n');
            foreach (string item in rows)
            {
              var line = item.Trim();
              if (line.Length > 0)
              {
                List<string> newthing = new List<string>();
                newthing.AddRange(line.Split(' '));
                // Runs of spaces leave empty pieces after Split, so "1.5  2.5 3600" gives four
                // pieces and keeps three.
                newthing.RemoveAll(string.IsNullOrEmpty);
                rowPositionsList.Add(newthing);
              }
            }
          }
        }

        // rangeSets
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // rangeSet
          if (forecastRoot.ChildNodes[i].Name == "gml:rangeSet")
          {
            valueData = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < valueData.ChildNodes.Count; i++)
        {
          // DataBlock
          if (valueData.ChildNodes[i].Name == "gml:DataBlock")
          {
            valueData = valueData.ChildNodes[i];
          }
        }
        for (int i = 0; i < valueData.ChildNodes.Count; i++)
        {
          // doubleOrNilReasonTupleList
          if (valueData.ChildNodes[i].Name == "gml:doubleOrNilReasonTupleList")
          {
            Debug.Log($"Value data found");

            valueData = valueData.ChildNodes[i];

            // regex can not be used on Webgl, ect
            string[] rows = valueData.InnerText.Split('\n');
            foreach (string item in rows)
            {
              var line = item.Trim();
              if (line.Length > 0)
              {
                List<string> newthing = new List<string>();
                newthing.AddRange(line.Split(' '));
                newthing.RemoveAll(string.IsNullOrEmpty);
                rowValuesList.Add(newthing);
              }
            }
          }
        }

        // Generate WeatherMomentDatas out of the gathered data
        if (rowValuesList != null &&
          rowValuesList.Count > 0 &&
          rowPositionsList != null &&
          rowPositionsList.Count > 0)
        {
          if (weatherTimePoints == null)
          {
            weatherTimePoints = new List<WeatherTimePoint>();
          }
          else
          {
            // The old list is emptied before the count check, so a mismatch leaves it empty and
            // GetCurrentWeather returns null.
            weatherTimePoints.Clear();
          }

          if (rowValuesList.Count != rowPositionsList.Count)
          {
            Debug.LogError($"Time and temperature data mismatch. Time value amount does not match temperature value amount");
            return;
          }

          for (int i = 0; i < rowValuesList.Count; i++)
          {
            Debug.Log($"{rowPositionsList[i].Count}, {rowValuesList[i].Count}");

            var newTimePoint = new WeatherTimePoint();
            newTimePoint.locationName = latestFetchPlace;
            // InvariantCulture reads the dot as decimal separator on any device locale. For
            // example, positions row "1.5 2.5 3600" and value row "-3.2 4.0" give latitude 1.5,
            // longitude 2.5, a dateTime one hour after the epoch in UTC, temperature -3.2 and wind
            // speed 4.0.
            newTimePoint.gpsLatitude = float.Parse(rowPositionsList[i][0], CultureInfo.InvariantCulture);
            newTimePoint.gpsLongitude = float.Parse(rowPositionsList[i][1], CultureInfo.InvariantCulture);
            // The timestamp must be a plain integer; long.Parse throws on a decimal value.
            newTimePoint.unixTime = long.Parse(rowPositionsList[i][2]); // epoch seconds
            newTimePoint.dateTime = UnixTimeStampToDateTime(newTimePoint.unixTime);
            newTimePoint.time = newTimePoint.dateTime.ToString();
            newTimePoint.temperature = float.Parse(rowValuesList[i][0], CultureInfo.InvariantCulture);
            newTimePoint.windSpeed = float.Parse(rowValuesList[i][1], CultureInfo.InvariantCulture);
            weatherTimePoints.Add(newTimePoint);
          }
        }
      }
    }

    /// <summary>
    /// Reads the time-value-pair format, where each wml2:point holds one MeasurementTVP. Only the
    /// time text and the temperature are set, so dateTime stays at its default.
    /// </summary>
    void ReadFmiUrlDataTimeValuePair(string url)
    {
      XmlTextReader textReader;
      XmlDocument doc;
      XmlNode forecastRoot = null;
      XmlNode node = null;

      textReader = new XmlTextReader(url);
      textReader.DtdProcessing = DtdProcessing.Prohibit;
      doc = new XmlDocument();
      doc.Load(textReader);

      if (doc != null)
      {
        Debug.Log($"Document fetched");
        Debug.Log($"Child nodes: {doc.ChildNodes.Count}");

        /*
         * Structure:
          * wfs:FeatureCollection
            * wfs:member
              * omso:PointTimeSeriesObservation
                * om:result
                  * wml2:MeasurementTimeseries
                    * wml2:point
                      * wml2:MeasurementTVP * n
         */

        // FeatureCollection
        for (int i = 0; i < doc.ChildNodes.Count; i++)
        {
          if (doc.ChildNodes[i].Name == "wfs:FeatureCollection")
          {
            forecastRoot = doc.ChildNodes[i];
          }
        }

        // Results
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // member
          if (forecastRoot.ChildNodes[i].Name == "wfs:member")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // PointTimeSeriesObservation
          if (forecastRoot.ChildNodes[i].Name == "omso:PointTimeSeriesObservation")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // result
          if (forecastRoot.ChildNodes[i].Name == "om:result")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // MeasurementTimeseries
          if (forecastRoot.ChildNodes[i].Name == "wml2:MeasurementTimeseries")
          {
            forecastRoot = forecastRoot.ChildNodes[i];
          }
        }
      }

      // forecastRoot is non-null once FeatureCollection is found, so the list is cleared even when
      // a deeper level is missing, and then no points are added.
      if (forecastRoot != null)
      {
        Debug.Log($"Timeseries found");

        if (weatherTimePoints == null)
        {
          weatherTimePoints = new List<WeatherTimePoint>();
        }
        else
        {
          weatherTimePoints.Clear();
        }

        Debug.Log($"Timeseries child count: {forecastRoot.ChildNodes.Count}");

        // Gather each timestamp and value pair of interest
        for (int i = 0; i < forecastRoot.ChildNodes.Count; i++)
        {
          // point
          if (forecastRoot.ChildNodes[i].Name == "wml2:point")
          {
            // The string indexer returns the first child element with that name.
            node = forecastRoot.ChildNodes[i]["wml2:MeasurementTVP"];

            WeatherTimePoint weatherEvent = new WeatherTimePoint();
            weatherEvent.time = node["wml2:time"].InnerText;
            weatherEvent.temperature = float.Parse(node["wml2:value"].InnerText, CultureInfo.InvariantCulture);

            weatherTimePoints.Add(weatherEvent);
          }
        }
      }
    }


    /// <summary>
    /// Adds the given seconds to the Unix epoch in UTC; 90 gives the epoch plus one minute thirty
    /// seconds, and fractional values are accepted.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
      // Unix timestamp is seconds past epoch
      System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
      dateTime = dateTime.AddSeconds(unixTimeStamp);
      return dateTime;
    }
  }
}
