/*
 * Maps each asset bundle tag to a fixed hash string by enum index and back, and hashes any text
 * into a 32-character key with CalcSha64. Tag, enum name and hash are linked only by position, so
 * tag_sha256 must keep the same order as Tags.
 */
using UnityEngine;

namespace app {
	public class AssetBundleDef {
		public enum Tags {
			version,	// 保存バージョン情報
			Windows,
			Android,
			iOS,
			OSX,
			WebPlayer,

			DLC001,		// DLC１

			// Noneは未使用
			DLC002,
			DLC003,
			DLC004,

			Max,
			/// <summary>
			/// None shares the value 10 with Max, one past the last table entry. NameToTag returns
			/// it when nothing matches.
			/// </summary>
			None=Max
		};
		
		/// <summary>
		/// 文字列のSha256ハッシュを生成
		/// </summary>
		/// <returns>The sha256.</returns>
		/// <param name="base_text">Base text.</param>
		public static string CalcSha64(string base_text)
		{
			// Takes the SHA-256 text, removes spaces and keeps the first 32 characters, so
			// Substring throws if fewer than 32 remain.
			return Cryptography.CalcSha256(base_text).Replace(" ", string.Empty).Substring(0,32).Trim();
		}
		
		private static readonly string[] tag_sha256 = {
			"5ca4f3850ccc331aaf8a257d6086e526a3b42a63e18cb11d020847985b31d188",
			"d598026a9cbc60505f138ce53ac78088d582100c196d0f70c7e2538d4a8d7e10",
			"6d612a86bee4b0a659b8b3affd6f1fbcad15c4cbbbbdc4996c6c01c786711a21",
			"355f5e74848522db142812706d3559c35daf9f66536507b4f5bf7ad3e1f68575",
			"6386f97e31ef35b2de97b7e2c5b135e18a1e400563ce815fbf77657fa2d46b54",
			"22be4235007623b5b21c190c468230e4d3f544acc06bbd2fa81f92be7ac53096",
			
			"9bc17c5c4679eaab73327dde506ae497",
			"b3e7547c3308dad1bd5363f5fb4633e4",
			"99e97700da44391cdd99d3795bcd1b78",
			"3f26cfbd39ad10dc60e4f9c7cc40f80a"
		};

		public static readonly long SPLIT_SIZE = 9437184; // 9MB
		
		/// <summary>
		/// TagからSha256文字列に変換
		/// </summary>
		/// <returns>The to sha256.</returns>
		/// <param name="tag">Tag.</param>
		public static string TagToSha256(Tags tag)
		{
			// Passing Tags.None or Tags.Max (10) indexes past the ten entries and throws.
			return tag_sha256[(int)tag];
		}
		
		/// <summary>
		/// タグを文字列化
		/// </summary>
		/// <returns>The to sha256.</returns>
		/// <param name="tag">Tag.</param>
		public static string TagToName(Tags tag)
		{
			return tag.ToString();
		}
		
		/// <summary>
		/// StringをTagに変換
		/// </summary>
		/// <returns>The tag.</returns>
		/// <param name="name">Tag.</param>
		public static Tags NameToTag(string name)
		{
			for(int i = 0; i < tag_sha256.Length; ++i ) {
				// Compares against the hash strings, not the enum names, so passing a hash gives
				// back its tag.
				if(tag_sha256[i].Equals(name)) {
					return (Tags)i;
				}
			}
			return Tags.None;
		}
		
		
		/// <summary>
		/// 文字列からSHA256に変換
		/// </summary>
		/// <returns>The name.</returns>
		/// <param name="name">Name.</param>
		public static string NameToSha256(string name)
		{
			for(int i = 0; i < tag_sha256.Length; ++i ) {
				// Enum.GetName is asked only for indices 0 to 9, so "Max" and "None" never match
				// and give an empty string. The match is case-sensitive.
				if(Tags.GetName(typeof(Tags), i).Equals(name)) {
					return tag_sha256[i];
				}
			}
			return string.Empty;
		}
		
		
	}
}
