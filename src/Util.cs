using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace app
{
	/// <summary>
	/// Small helpers shared by the whole game: log, frame rate, bit fields, time strings, files.
	/// </summary>
	public static class Util
	{
		/// <summary>Frame rate that every frame count in the data is written for.</summary>
		public const float base_fps = 60.0f;

		/// <summary>Frame rate the game runs at.</summary>
		public static float fps { get { return fps_; } }
		static float fps_ = 60.0f;

		/// <summary>
		/// Base frames that one game frame stands for (1 at 60 fps, 2 at 30 fps); the step handed to
		/// Timer.Update. It does not follow Time.timeScale.
		/// </summary>
		public static float update_frame { get { return base_fps / fps_; } }

		/// <summary>Seconds of game time of this frame (scaled by Time.timeScale).</summary>
		public static float DeltaTime { get { return Time.deltaTime; } }

		public const float DEG_TO_RAD = (float)(Math.PI / 180.0);

		/// <summary>A position far outside every field: puts an object out of play.</summary>
		public static readonly Vector3 INVALID_VEC3 = new Vector3(-99999.0f, -99999.0f, -99999.0f);

		// The fixed key string handed to Cryptography for the save files.
		const string STR_RAND = "Qm7xT2vKp9LwR4cZ";

		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			Debug.LogError(message);
		}

		/// <summary>
		/// Waits the given seconds of real time, so it also runs out while Time.timeScale is 0.
		/// </summary>
		public static IEnumerator WaitForSecondsIgnoreTimeScale(float sec)
		{
			float start = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - start < sec)
			{
				yield return null;
			}
		}

		public static bool StringEqual(string a, string b)
		{
			return string.Equals(a, b, StringComparison.Ordinal);
		}

		/// <summary>
		/// A decimal label ("3084382347") gives that number; any other string gives a stable
		/// 32-bit FNV-1a hash of its UTF-8 bytes (the same on every run and machine).
		/// </summary>
		public static uint StringToUInt32(string str)
		{
			if (str == null)
			{
				return 0;
			}
			uint num;
			if (uint.TryParse(str, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out num))
			{
				return num;
			}
			return Fnv1a(str);
		}

		/// <summary>
		/// A stable non-negative code for a string (an order id): the receipt server answers with
		/// the same code on success.
		/// </summary>
		public static int StringToCode(string str)
		{
			return (int)(Fnv1a(str ?? string.Empty) & 0x7FFFFFFFu);
		}

		static uint Fnv1a(string str)
		{
			uint hash = 2166136261u;
			foreach (byte b in Encoding.UTF8.GetBytes(str))
			{
				hash ^= b;
				hash = unchecked(hash * 16777619u);
			}
			return hash;
		}

		/// <summary>The fixed key string for Cryptography.Save/Load.</summary>
		public static string GetStrRand()
		{
			return STR_RAND;
		}

		/// <summary>Drops the '\0' characters left at the end of decrypted text.</summary>
		public static void JsonTrim(ref string json)
		{
			if (json != null)
			{
				json = json.TrimEnd('\0');
			}
		}

		/// <summary>Mask of `bit` bits starting at bit `shift`.</summary>
		public static uint CalcMask(int bit, int shift)
		{
			ulong mask = ((1ul << bit) - 1ul) << shift;
			return (uint)mask;
		}

		/// <summary>The field under `mask`, moved down to bit 0.</summary>
		public static uint CalcBitValue(uint value, uint mask, int shift)
		{
			return (value & mask) >> shift;
		}

		/// <summary>
		/// `value` with the field under `mask` replaced by `bits`; a number too large for the field is
		/// held at the field's maximum, and the other bits are kept.
		/// </summary>
		public static uint OverwriteBitValue(uint value, uint bits, uint mask, int shift)
		{
			uint max = mask >> shift;
			if (bits > max)
			{
				bits = max;
			}
			return (value & ~mask) | ((bits << shift) & mask);
		}

		/// <summary>Number of members of an enum.</summary>
		public static int EnumLen<T>()
		{
			return Enum.GetValues(typeof(T)).Length;
		}

		/// <summary>Stage index (0-based) to the stage number shown to the player (1-based).</summary>
		public static int StageIdxToNo(int stage_idx)
		{
			return stage_idx + 1;
		}

		public static long TimeTickToMilliSeconds(long tick)
		{
			return tick / TimeSpan.TicksPerMillisecond;
		}

		/// <summary>Whole days in a tick count.</summary>
		public static int TimeTickToDays(long tick)
		{
			return (int)(tick / TimeSpan.TicksPerDay);
		}

		/// <summary>"hh:mm:ss" (hours may pass 24), written into sb; a negative span shows 00:00:00.</summary>
		public static string ToHourMinuteSecondString(TimeSpan span, StringBuilder sb)
		{
			long total = (long)span.TotalSeconds;
			if (total < 0)
			{
				total = 0;
			}
			sb.Length = 0;
			AppendTwoDigits(sb, total / 3600);
			sb.Append(':');
			AppendTwoDigits(sb, (total / 60) % 60);
			sb.Append(':');
			AppendTwoDigits(sb, total % 60);
			return sb.ToString();
		}

		public static string ToHourMinuteSecondString(long tick, StringBuilder sb)
		{
			return ToHourMinuteSecondString(new TimeSpan(tick), sb);
		}

		static void AppendTwoDigits(StringBuilder sb, long num)
		{
			if (num < 10)
			{
				sb.Append('0');
			}
			sb.Append(num);
		}

		/// <summary>
		/// Writes the decimal digits of num into sb from index `top` on, overwriting the characters
		/// there (no new string): 5 at top 2 of "   %" gives "  5%".
		/// </summary>
		public static void NumToStringBuilder(int num, StringBuilder sb, int top)
		{
			string digits = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
			while (sb.Length < top + digits.Length)
			{
				sb.Append(' ');
			}
			for (int i = 0; i < digits.Length; i++)
			{
				sb[top + i] = digits[i];
			}
		}

		/// <summary>"a.b.c" to a number that compares like the version: a in bits 16 and up, b in 8-15, c in 0-7.</summary>
		public static uint VersionToUInt(string version)
		{
			if (string.IsNullOrEmpty(version))
			{
				return 0;
			}
			string[] parts = version.Trim().Split('.');
			uint[] nums = new uint[3];
			for (int i = 0; i < nums.Length && i < parts.Length; i++)
			{
				uint.TryParse(parts[i], out nums[i]);
			}
			// minor and patch are held to their 8 bits so they never reach the part above.
			uint result = (nums[0] << 16) | (Math.Min(nums[1], 0xFFu) << 8) | Math.Min(nums[2], 0xFFu);
			return result;
		}

		/// <summary>
		/// Cuts a file into parts of at most `size` bytes, written beside it as "name_000", "name_001",
		/// ... (no extension: the upload tool names each file on the server without its extension);
		/// returns the part file names. A file that fits in one part is not cut (empty list).
		/// </summary>
		public static string[] SplitFile(string path, long size)
		{
			long length = new FileInfo(path).Length;
			if (size <= 0 || length <= size)
			{
				return new string[0];
			}
			string dir = Path.GetDirectoryName(path);
			string name = Path.GetFileName(path);
			int count = (int)((length + size - 1) / size);
			string[] parts = new string[count];
			byte[] buffer = new byte[81920];
			using (FileStream src = File.OpenRead(path))
			{
				for (int i = 0; i < count; i++)
				{
					parts[i] = name + "_" + i.ToString("D3");
					using (FileStream dst = File.Create(Path.Combine(dir, parts[i])))
					{
						long rest = Math.Min(size, length - (long)i * size);
						while (rest > 0)
						{
							int read = src.Read(buffer, 0, (int)Math.Min(buffer.Length, rest));
							if (read <= 0)
							{
								break;
							}
							dst.Write(buffer, 0, read);
							rest -= read;
						}
					}
				}
			}
			return parts;
		}

		/// <summary>Joins the parts in dir, in order, into dir/name (the parts are left in place).</summary>
		public static void MargeFile(string dir, string[] parts, string name)
		{
			using (FileStream dst = File.Create(Path.Combine(dir, name)))
			{
				foreach (string part in parts)
				{
					using (FileStream src = File.OpenRead(Path.Combine(dir, part)))
					{
						src.CopyTo(dst);
					}
				}
			}
		}
	}
}
