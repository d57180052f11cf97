/*
 * Sprite set kinds; each name, through ToString, names a sprite folder.
 */
using UnityEngine;

namespace app {
	public class NumberTextDef {
		public enum Type {
			NUMBER_MISSION_0N,			//ミッションリストみたいな
			NUMBER_MISSION_1N,
			NUMBER_NOMAL,					//ミッションリストのコインの量とか
			NUMBER_STAGE_0N,				//点数とか
			Max
		}
	}

}
//namespace
