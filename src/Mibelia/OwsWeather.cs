/*
 * Serializable classes that only hold fields for weather condition, temperatures and pressure,
 * wind, cloud cover and sunrise and sunset values. Unity serialization matches data to fields by
 * name, so renaming a field such as feels_like changes which value it receives.
 */
using UnityEngine;

namespace Mibelia
{
	[System.Serializable]
	public class OwsWeather
	{
		public int id;
		public string main;
		public string description;
		public string icon;
	}

	[System.Serializable]
	public class OwsMain
	{
		public float temp;
		public float feels_like;
		public float temp_min;
		public float temp_max;
		public float pressure;
		public float humidity;
	}

	[System.Serializable]
	public class OwsWind
	{
		public float speed;
		public int deg;
	}

	[System.Serializable]
	public class OwsClouds
	{
		public int all;
	}

	[System.Serializable]
	public class OwsSys
	{
		public int type;
		public int id;
		public float message;
		public string country;
		public long sunrise;
		public long sunset;
	}
}
