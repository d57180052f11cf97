// Stand-in for the Google Analytics V3 plug-in (a component in the game): records each hit it is given, with a log line.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	// One hit: its type ("screenview", "event", "transaction", "item") and its fields by
	// measurement-protocol name.
	public class Hit
	{
		public string Type;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();

		public override string ToString()
		{
			return Type + " " + string.Join(", ", Fields.Select(p => p.Key + "=" + p.Value));
		}
	}

	readonly List<Hit> hits_ = new List<Hit>();

	// Every hit given, in order; Dispatched counts those sent by DispatchHits.
	public IList<Hit> Hits
	{
		get { return hits_; }
	}

	public int Dispatched { get; private set; }

	public void DispatchHits()
	{
		Debug.Log("GoogleAnalyticsV3: dispatched " + (hits_.Count - Dispatched) + " hits");
		Dispatched = hits_.Count;
	}

	public void LogScreen(string title)
	{
		Record("screenview", "cd", title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Record("event", "ec", eventCategory, "ea", eventAction, "el", eventLabel, "ev", Number(value));
	}

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		Record("transaction", "ti", transID, "ta", affiliation, "tr", Number(revenue), "tt", Number(tax), "ts", Number(shipping), "cu", currencyCode);
	}

	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
	{
		Record("item", "ti", transID, "in", name, "ic", sku, "iv", category, "ip", Number(price), "iq", Number(quantity), "cu", currencyCode);
	}

	static string Number(double value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	void Record(string type, params string[] fields)
	{
		var hit = new Hit { Type = type };
		for(int i = 0; i + 1 < fields.Length; i += 2)
		{
			hit.Fields[fields[i]] = fields[i + 1];
		}
		hits_.Add(hit);
		Debug.Log("GoogleAnalyticsV3: " + hit);
	}
}
