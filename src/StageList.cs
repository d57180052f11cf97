using System.Collections.Generic;
using UnityEngine;

namespace app
{
	/// <summary>
	/// The stages' prefab names (under "Stage/ID/"), by stage index; read from a text list, one
	/// name a line.
	/// </summary>
	public class StageList
	{
		private List<string> names_ = new List<string>();

		/// <summary>
		/// Loads the list; blank lines are skipped. A missing list leaves it empty.
		/// </summary>
		public void Initialize(string resource_path)
		{
			names_.Clear();
			TextAsset text_asset = Resources.Load<TextAsset>(resource_path);
			if (text_asset == null)
			{
				Util.LogError("ステージリストが読み込めません：" + resource_path);
				return;
			}
			foreach (string line in text_asset.text.Split('\n'))
			{
				string name = line.Trim();
				if (name.Length > 0)
				{
					names_.Add(name);
				}
			}
		}

		/// <summary>
		/// The name of the stage at stage_idx (0-based); an index outside the list gives "".
		/// </summary>
		public string GetStageName(int stage_idx)
		{
			if (stage_idx < 0 || stage_idx >= names_.Count)
			{
				return string.Empty;
			}
			return names_[stage_idx];
		}
	}
}
