/*
 * Fills the weather labels from either a WeatherTimePoint or an OpenWeatherMap response. A null
 * source clears the place, temperature and wind labels, leaving the description as it was.
 * Temperature is rounded to a whole number, wind is shown with one decimal, and a missing place
 * name shows "Default".
 */
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class UIWeather : MonoBehaviour
    {
        public TextMeshProUGUI placeText;
        public TextMeshProUGUI temperatureText;
        public TextMeshProUGUI windText;
        public TextMeshProUGUI descriptionText;

        public void SetWeather(WeatherTimePoint wtp)
        {
            if (wtp == null)
            {
                placeText.text = "";
                temperatureText.text = "";
                windText.text = "";
                return;
            }
            placeText.text = wtp.locationName == null ? "Default" : wtp.locationName;
            temperatureText.text = Mathf.RoundToInt(wtp.temperature).ToString();
            windText.text = wtp.windSpeed.ToString("0.0");
            // A WeatherTimePoint supplies no description here, so any text left from an earlier
            // OpenWeatherMap update is cleared.
            descriptionText.text = "";
        }

        public void SetWeatherOws(OpenWeatherMapResponse ows)
        {
            if (ows == null)
            {
                placeText.text = "";
                temperatureText.text = "";
                windText.text = "";
                return;
            }
            placeText.text = ows.name == null ? "Default" : ows.name;
            temperatureText.text = Mathf.RoundToInt(ows.main.temp).ToString();
            windText.text = ows.wind.speed.ToString("0.0");
            // Only the first weather entry's description is shown.
            descriptionText.text = ows.weather[0].description;
        }
    }
}
