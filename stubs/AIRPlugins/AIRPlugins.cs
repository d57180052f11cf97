// Stand-in for the device's native plug-in (AIRPlugins): this machine's identifiers, the device check (unmodified unless a test says otherwise) and a blank screen capture.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;

public static class AIRPlugins
{
	static bool created_;
	static bool modified_;

	// ---- stand-in calls (not in the plug-in) --------------------------------------

	// Makes the device check find a modified (rooted or tampered) device, or an unmodified one again.
	public static void StandInSetModified(bool modified)
	{
		modified_ = modified;
	}

	// Where the last screen capture was written.
	public static string LastCapturePath { get; private set; }

	// ---- plug-in calls --------------------------------------------------------------

	public static void CreateInstance()
	{
		if(created_)
		{
			return;
		}
		created_ = true;
		Debug.Log("AIRPlugins: device " + SystemInfo.deviceModel + " id " + GetUniqueID());
	}

	// True for an unmodified device.
	public static bool CheckThrough()
	{
		return !modified_;
	}

	public static string GetUniqueID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	// The old form of the id: the network adapter's address ("xx:xx:xx:xx:xx:xx", 17 characters)
	// before the id.
	public static string GetOldUniqueID()
	{
		return MacAddress() + GetUniqueID();
	}

	public static string GetSerial()
	{
		foreach(var path in new[] { "/sys/class/dmi/id/product_serial", "/sys/class/dmi/id/board_serial", "/sys/class/dmi/id/product_uuid" })
		{
			var text = ReadFirst(path);
			if(!string.IsNullOrEmpty(text))
			{
				return text;
			}
		}
		return Environment.MachineName;
	}

	// This machine has no phone modem or SIM card: no IMEI, IMSI or ICCID (empty, as a device without them answers).
	public static string GetIMEI()
	{
		return string.Empty;
	}

	public static string GetIMSI()
	{
		return string.Empty;
	}

	public static string GetICCID()
	{
		return string.Empty;
	}

	// True when the ids saved with the data are this machine's.
	public static bool CheckUniqueIDs(string unique_id, string serial, string iccid, string imei, string imsi)
	{
		return Same(unique_id, GetUniqueID()) && Same(serial, GetSerial()) && Same(iccid, GetICCID())
			&& Same(imei, GetIMEI()) && Same(imsi, GetIMSI());
	}

	// Saves the screen (blank here: nothing is drawn) as a PNG at the end of the frame.
	public static IEnumerator CaptureScreen()
	{
		yield return new WaitForEndOfFrame();
		var folder = Path.Combine(Application.persistentDataPath, "Screenshots");
		Directory.CreateDirectory(folder);
		var path = Path.Combine(folder, "capture_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
		File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		LastCapturePath = path;
		Debug.Log("AIRPlugins.CaptureScreen: " + path);
	}

	static bool Same(string a, string b)
	{
		return (a ?? string.Empty) == (b ?? string.Empty);
	}

	static string ReadFirst(string path)
	{
		try
		{
			return File.ReadAllText(path).Trim();
		}
		catch(Exception)
		{
			return null;
		}
	}

	static string MacAddress()
	{
		try
		{
			var adapter = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.OrderBy(n => n.Name)
				.Select(n => n.GetPhysicalAddress().GetAddressBytes())
				.FirstOrDefault(b => b.Length == 6);
			if(adapter != null)
			{
				return string.Join(":", adapter.Select(b => b.ToString("x2")));
			}
		}
		catch(Exception)
		{
		}
		return "00:00:00:00:00:00";
	}
}
