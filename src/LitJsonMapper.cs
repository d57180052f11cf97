using System;
using System.Globalization;
using LitJson;

namespace app
{
	/// <summary>
	/// LitJson's JsonMapper with the conversions the save data needs: DateTime as a round-trip
	/// string (LitJson writes it in the current culture and drops the sub-seconds), and whole
	/// numbers read as long into double, float and ulong fields.
	/// </summary>
	public static class LitJsonMapper
	{
		static LitJsonMapper()
		{
			JsonMapper.RegisterExporter<DateTime>((value, writer) => writer.Write(value.ToString("o", CultureInfo.InvariantCulture)));
			JsonMapper.RegisterImporter<string, DateTime>(input => DateTime.Parse(input, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
			JsonMapper.RegisterImporter<long, double>(input => (double)input);
			JsonMapper.RegisterImporter<long, float>(input => (float)input);
			JsonMapper.RegisterImporter<long, ulong>(input => checked((ulong)input));
			JsonMapper.RegisterImporter<int, ulong>(input => checked((ulong)input));
		}

		public static string ToJson(object obj)
		{
			return JsonMapper.ToJson(obj);
		}

		public static T ToObject<T>(string json)
		{
			return JsonMapper.ToObject<T>(json);
		}
	}
}
