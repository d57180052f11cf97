/*
 * Loads an encrypted JSON price table and turns each entry into a PriceInfo, keyed by a uint label
 * parsed from that entry's JSON key. PriceManager is a static facade over one lazily created
 * instance. CreateInstance must run before Initialize, and a failed load in Initialize discards
 * the instance, after which every getter returns null. While loading, entries with a positive
 * reward stage or character diamond stage number are also indexed by that number minus one, so
 * stage lookups take zero-based indices. PriceLabelDef supplies the label constants and
 * per-character label arrays that callers and GetCharaBuyDiamond match against.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace app
{
	public class PriceLabelDef
	{
		/// <summary>
		/// Each label is compared with the uint parsed from a key of the price JSON, so a constant
		/// finds an entry only when the two values are equal.
		/// </summary>
		public const uint PRICE_AREA_RANK3_COMPLETE_REWARD = 823790181u;
		public const uint PRICE_BONUS_STAGE_1 = 3049870214u;
		public const uint PRICE_BONUS_STAGE_2 = 3379571704u;
		public const uint PRICE_BONUS_STAGE_3 = 3556051366u;
		public const uint PRICE_BONUS_STAGE_4 = 3088152146u;
		public const uint PRICE_BONUS_STAGE_5 = 878101864u;
		public const uint PRICE_BONUS_STAGE_6 = 2200423585u;
		public const uint PRICE_BONUS_STAGE_7 = 2610373660u;
		public const uint PRICE_BOOST_BALLOON = 3020141977u;
		public const uint PRICE_BOOST_BARRICADE = 1936165294u;
		public const uint PRICE_BOOST_CATCH = 4051558707u;
		public const uint PRICE_BOOST_FEVER_PLUS = 1472026540u;
		public const uint PRICE_BOOST_SCORE_UP = 4181140576u;
		public const uint PRICE_BOOST_SPEED_DOWN = 703179803u;
		public const uint PRICE_BOOST_SPEED_UP = 3753369798u;
		public const uint PRICE_BOOST_STAMP = 861872016u;
		public const uint PRICE_CHARA_001 = 3084382347u;
		public const uint PRICE_CHARA_002 = 421347785u;
		public const uint PRICE_CHARA_003 = 2477133926u;
		public const uint PRICE_CHARA_004 = 390627890u;
		public const uint PRICE_CHARA_005 = 2567196107u;
		public const uint PRICE_CHARA_006 = 3636155088u;
		public const uint PRICE_CHARA_007 = 3716980753u;
		public const uint PRICE_CHARA_008 = 2130676808u;
		public const uint PRICE_CHARA_009 = 2621916817u;
		public const uint PRICE_CHARA_010 = 4093630976u;
		public const uint PRICE_CHARA_011 = 126222906u;
		public const uint PRICE_CHARA_012 = 3448315619u;
		public const uint PRICE_CHARA_013 = 1908040518u;
		public const uint PRICE_CHARA_CREATE_PARTS_BODY_COM = 2953309266u;
		public const uint PRICE_CHARA_CREATE_PARTS_BODY_COM_DIA = 1932432456u;
		public const uint PRICE_CHARA_CREATE_PARTS_COLOR_COM = 3240144206u;
		public const uint PRICE_CHARA_CREATE_PARTS_COLOR_COM_DIA = 3129332206u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION0_COM = 4044441529u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION0_COM_DIA = 801434648u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION1_COM = 36749674u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION1_COM_DIA = 2406198836u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION2_COM = 4106041752u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION2_COM_DIA = 744934924u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION3_COM = 903117338u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION3_COM_DIA = 2651711526u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION4_COM = 638971867u;
		public const uint PRICE_CHARA_CREATE_PARTS_DECORATION4_COM_DIA = 808443267u;
		public const uint PRICE_CHARA_CREATE_PARTS_EYEBROW_COM = 253037583u;
		public const uint PRICE_CHARA_CREATE_PARTS_EYEBROW_COM_DIA = 1278773479u;
		public const uint PRICE_CHARA_CREATE_PARTS_EYE_COM = 287944788u;
		public const uint PRICE_CHARA_CREATE_PARTS_EYE_COM_DIA = 961600957u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_COM = 3341768821u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_COM_DIA = 4024933069u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_FRONT_COM = 644221325u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_FRONT_COM_DIA = 1298715619u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_PARTS_COM = 1452194250u;
		public const uint PRICE_CHARA_CREATE_PARTS_HAIR_PARTS_COM_DIA = 2664097790u;
		public const uint PRICE_CHARA_CREATE_PARTS_MOUTH_COM = 4059685514u;
		public const uint PRICE_CHARA_CREATE_PARTS_MOUTH_COM_DIA = 3862264357u;
		public const uint PRICE_CHARA_CREATE_PARTS_NOSE_COM = 2676013365u;
		public const uint PRICE_CHARA_CREATE_PARTS_NOSE_COM_DIA = 3002017467u;
		public const uint PRICE_CHARA_CREATE_UNLOCK = 2386922948u;
		public const uint PRICE_CHARA_DIA_001 = 963832270u;
		public const uint PRICE_CHARA_DIA_002 = 2281326548u;
		public const uint PRICE_CHARA_DIA_003 = 1338768695u;
		public const uint PRICE_CHARA_DIA_004 = 2795674351u;
		public const uint PRICE_CHARA_DIA_005 = 1627276217u;
		public const uint PRICE_CHARA_DIA_006 = 2590951846u;
		public const uint PRICE_CHARA_DIA_007 = 2241680679u;
		public const uint PRICE_CHARA_DIA_008 = 3060938374u;
		public const uint PRICE_CHARA_DIA_009 = 3814791637u;
		public const uint PRICE_CHARA_DIA_010 = 2131919422u;
		public const uint PRICE_CHARA_DIA_011 = 4250599505u;
		public const uint PRICE_CHARA_DIA_012 = 886433026u;
		public const uint PRICE_CHARA_DIA_013 = 3508925739u;
		public const uint PRICE_CHARGE_LIFE = 2053213217u;
		public const uint PRICE_CONTINUE = 2193663259u;
		public const uint PRICE_FRIEND_INVITATION = 4168809728u;
		public const uint PRICE_FRIEND_INVITED = 3946197804u;
		public const uint PRICE_KEY = 1122835468u;
		public const uint PRICE_RESCUE_REWARD_COIN = 2713733946u;
		public const uint PRICE_REWARD_AD_MOVIE = 3594792896u;
		public const uint PRICE_REWARD_FB_SHARE = 3660676327u;
		public const uint PRICE_SHOP_DIAMOND_10 = 1403421219u;
		public const uint PRICE_SHOP_DIAMOND_120 = 1900109492u;
		public const uint PRICE_SHOP_DIAMOND_330 = 3644122262u;
		public const uint PRICE_SHOP_DIAMOND_55 = 2933247361u;
		public const uint PRICE_SHOP_DIAMOND_750 = 3443383515u;
		public const uint PRICE_STAGE_CLEAR = 2449470891u;
		public const uint PRICE_STAGE_REWARD_NO050 = 1700826604u;
		public const uint PRICE_STAGE_REWARD_NO100 = 3491805670u;
		public const uint PRICE_STAGE_REWARD_NO150 = 2886940486u;
		public const uint PRICE_STAGE_REWARD_NO200 = 1169651637u;
		public const uint PRICE_STAGE_REWARD_NO250 = 3505372833u;
		public const uint PRICE_STAGE_REWARD_NO300 = 3886594878u;
		/// <summary>
		/// Indexed by PlayerID; zero entries at both ends mark slots with no coin price.
		/// </summary>
		public static readonly uint[] COIN_PRICE_LABELS = new uint[]
		{
			0u,
			PRICE_CHARA_001,
			PRICE_CHARA_002,
			PRICE_CHARA_003,
			PRICE_CHARA_004,
			PRICE_CHARA_005,
			PRICE_CHARA_006,
			PRICE_CHARA_007,
			PRICE_CHARA_008,
			PRICE_CHARA_009,
			PRICE_CHARA_010,
			PRICE_CHARA_011,
			PRICE_CHARA_012,
			PRICE_CHARA_013,
			0u
		};
		/// <summary>
		/// Indexed by PlayerID, as GetCharaBuyDiamond relies on.
		/// </summary>
		public static readonly uint[] DIAMOND_PRICE_LABELS = new uint[]
		{
			0u,
			PRICE_CHARA_DIA_001,
			PRICE_CHARA_DIA_002,
			PRICE_CHARA_DIA_003,
			PRICE_CHARA_DIA_004,
			PRICE_CHARA_DIA_005,
			PRICE_CHARA_DIA_006,
			PRICE_CHARA_DIA_007,
			PRICE_CHARA_DIA_008,
			PRICE_CHARA_DIA_009,
			PRICE_CHARA_DIA_010,
			PRICE_CHARA_DIA_011,
			PRICE_CHARA_DIA_012,
			PRICE_CHARA_DIA_013,
			0u
		};
		public PriceLabelDef()
		{
		}
	}

	public class PriceManager
	{
		/// <summary>
		/// LitJson fills this from one JSON entry, so the public field names must match the entry's
		/// member names for their values to be mapped.
		/// </summary>
		public class PriceInfo
		{
			/// <summary>
			/// Read by IsDiamond and IsCoin: 0 means diamond and 1 means coin, and any other value
			/// makes both false.
			/// </summary>
			public int kind;

			public int value;

			/// <summary>
			/// One-based. LoadPriceData stores the entry under this value minus one, and zero or
			/// below leaves it out of the stage reward index.
			/// </summary>
			public int reward_stage_no;

			/// <summary>
			/// One-based like reward_stage_no; a positive value registers this entry's label for
			/// GetCharaBuyDiamond under this value minus one.
			/// </summary>
			public int chara_diamond_stage_no;

			public int chara_coin_stage_no;

			public int calc;

			/// <summary>
			/// Private, so JSON mapping does not fill it; the loaders set it from the entry's key
			/// after mapping.
			/// </summary>
			private uint label;

			public int Kind
			{
				get
				{
					return this.kind;
				}
			}

			public int Value
			{
				get
				{
					return this.value;
				}
			}

			public int RewardStageNo
			{
				get
				{
					return this.reward_stage_no;
				}
			}

			public int CharaDiamondStageNo
			{
				get
				{
					return this.chara_diamond_stage_no;
				}
			}

			public int CharaCoinStageNo
			{
				get
				{
					return this.chara_coin_stage_no;
				}
			}

			public int Calc
			{
				get
				{
					return this.calc;
				}
			}

			public bool IsDiamond
			{
				get
				{
					return this.kind == 0;
				}
			}

			public bool IsCoin
			{
				get
				{
					return this.kind == 1;
				}
			}

			public void SetLabel(uint label)
			{
				this.label = label;
			}

			public uint GetLabel()
			{
				return this.label;
			}
		}

		private const string price_filepath_ = "Params/ui/price";

		/// <summary>
		/// Parsed JSON kept after loading; Release clears it while the derived dictionaries stay
		/// usable.
		/// </summary>
		private LitJson.JsonData price_data_;

		/// <summary>
		/// Maps a zero-based stage index to its reward entry.
		/// </summary>
		private Dictionary<int, app.PriceManager.PriceInfo> stage_reward_ = new Dictionary<int, app.PriceManager.PriceInfo>();

		/// <summary>
		/// Maps a zero-based stage index to the label of the character diamond price tied to that
		/// stage.
		/// </summary>
		private Dictionary<int, uint> chara_buy_diamond_label_ = new Dictionary<int, uint>();

		/// <summary>
		/// Holds every loaded entry by label; LoadPriceData replaces it with a new dictionary on
		/// each load.
		/// </summary>
		private Dictionary<uint, app.PriceManager.PriceInfo> price_info_dic_ = new Dictionary<uint, app.PriceManager.PriceInfo>();

		private static app.PriceManager instance_
		{
			get;
			set;
		}

		/// <summary>
		/// A second call keeps the existing instance and its loaded data.
		/// </summary>
		public static void CreateInstance()
		{
			if (app.PriceManager.instance_ == null)
			{
				app.PriceManager.instance_ = new app.PriceManager();
			}
		}

		public static void DestroyInstance()
		{
			app.PriceManager.instance_ = null;
		}

		/// <summary>
		/// Does nothing before CreateInstance. If the price file cannot be loaded, the instance is
		/// dropped, so later lookups return null instead of reading empty tables.
		/// </summary>
		public static void Initialize()
		{
			if (app.PriceManager.instance_ == null)
			{
				return;
			}
			if (!app.PriceManager.instance_.LoadPriceData())
			{
				app.PriceManager.DestroyInstance();
				return;
			}
		}

		/// <summary>
		/// Drops only the raw JSON; GetPriceInfo, GetStageReward and GetCharaBuyDiamond keep
		/// working from the dictionaries built at load time.
		/// </summary>
		public static void Release()
		{
			if (app.PriceManager.instance_ == null)
			{
				return;
			}
			app.PriceManager.instance_.price_data_ = null;
		}

		/// <summary>
		/// Served from the cache built by LoadPriceData; returns null when there is no instance or
		/// no entry for the label.
		/// </summary>
		public static app.PriceManager.PriceInfo GetPriceInfo(uint label)
		{
			if (app.PriceManager.instance_ == null)
			{
				return null;
			}
			if (app.PriceManager.instance_.price_info_dic_ == null)
			{
				return null;
			}
			if (!app.PriceManager.instance_.price_info_dic_.ContainsKey(label))
			{
				return null;
			}
			return app.PriceManager.instance_.price_info_dic_[label];
		}

		/// <summary>
		/// Reads, decrypts and parses the whole file on every call, then scans the keys one by one.
		/// It returns a new PriceInfo, not the cached one, and needs an instance to exist but uses
		/// none of its state.
		/// </summary>
		public static app.PriceManager.PriceInfo GetPriceInfoFromFile(uint label)
		{
			if (app.PriceManager.instance_ == null)
			{
				return null;
			}
			UnityEngine.TextAsset textAsset = ResourceManager.Load("Params/ui/price", ResourceType.Params, ResourceManager.ResExt.json) as UnityEngine.TextAsset;
			if (!textAsset)
			{
				return null;
			}
			string json = Encoding.Unicode.GetString(Cryptography.Decrypt(textAsset.bytes, Cryptography.GenerageKey(Util.GetStrRand()), Cryptography.GenerageIV("iv_generate_1423")));
			Util.JsonTrim(ref json);
			LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(json);
			foreach (string current in ((IEnumerable<string>)jsonData.Keys))
			{
				// The first key whose parsed value equals the label wins; if none match, the
				// method returns null.
				if (Util.StringToUInt32(current) == label)
				{
					app.PriceManager.PriceInfo priceInfo = LitJson.JsonMapper.ToObject<app.PriceManager.PriceInfo>(LitJson.JsonMapper.ToJson(jsonData[current]));
					priceInfo.SetLabel(label);
					return priceInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// stage_idx is zero-based: an entry with reward_stage_no 5 is found with stage_idx 4.
		/// </summary>
		public static app.PriceManager.PriceInfo GetStageReward(int stage_idx)
		{
			if (app.PriceManager.instance_ == null)
			{
				return null;
			}
			if (!app.PriceManager.instance_.stage_reward_.ContainsKey(stage_idx))
			{
				return null;
			}
			return app.PriceManager.instance_.stage_reward_[stage_idx];
		}

		/// <summary>
		/// player_id is set to None before any check, so callers get None on every failure path.
		/// </summary>
		public static app.PriceManager.PriceInfo GetCharaBuyDiamond(int stage_idx, out PlayerID player_id)
		{
			player_id = PlayerID.None;
			if (app.PriceManager.instance_ == null)
			{
				return null;
			}
			if (!app.PriceManager.instance_.chara_buy_diamond_label_.ContainsKey(stage_idx))
			{
				return null;
			}
			uint label = app.PriceManager.instance_.chara_buy_diamond_label_[stage_idx];
			app.PriceManager.PriceInfo priceInfo = app.PriceManager.GetPriceInfo(label);
			// Labels in chara_buy_diamond_label_ come only from entries with a positive diamond
			// stage number, so this normally holds; a null priceInfo falls through and is returned
			// as null.
			if (priceInfo != null && priceInfo.CharaDiamondStageNo > 0)
			{
				// The label's position in DIAMOND_PRICE_LABELS is the PlayerID:
				// PRICE_CHARA_DIA_003 sits at index 3 and yields (PlayerID)3.
				int player_index = System.Array.IndexOf<uint>(app.PriceLabelDef.DIAMOND_PRICE_LABELS, label);
				if (player_index < 0)
				{
					// A diamond-stage label missing from the array yields no price rather than a
					// wrong character.
					player_id = PlayerID.None;
					priceInfo = null;
				}
				else
				{
					player_id = (PlayerID)player_index;
				}
			}
			return priceInfo;
		}

		/// <summary>
		/// Must run on the object held in instance_, as Initialize does, because the loop reads
		/// price_data_ through instance_ rather than this.
		/// </summary>
		private bool LoadPriceData()
		{
			UnityEngine.TextAsset textAsset = ResourceManager.Load("Params/ui/price", ResourceType.Params, ResourceManager.ResExt.json) as UnityEngine.TextAsset;
			if (!textAsset)
			{
				return false;
			}
			// The bytes are decrypted with a key from Util.GetStrRand and a fixed IV, decoded as
			// UTF-16 through Encoding.Unicode, and trimmed by JsonTrim before parsing.
			string json = Encoding.Unicode.GetString(Cryptography.Decrypt(textAsset.bytes, Cryptography.GenerageKey(Util.GetStrRand()), Cryptography.GenerageIV("iv_generate_1423")));
			Util.JsonTrim(ref json);
			this.price_data_ = LitJson.JsonMapper.ToObject(json);
			// Only this dictionary is recreated. stage_reward_ and chara_buy_diamond_label_ keep
			// keys from any earlier load, and matching keys are overwritten.
			this.price_info_dic_ = new Dictionary<uint, app.PriceManager.PriceInfo>();
			foreach (string current in ((IEnumerable<string>)this.price_data_.Keys))
			{
				// Each value is serialized back to text and mapped onto PriceInfo, the same route
				// GetPriceInfoFromFile uses.
				app.PriceManager.PriceInfo priceInfo = LitJson.JsonMapper.ToObject<app.PriceManager.PriceInfo>(LitJson.JsonMapper.ToJson(app.PriceManager.instance_.price_data_[current]));
				uint label = Util.StringToUInt32(current);
				priceInfo.SetLabel(label);
				// If two entries share a reward stage number, the one iterated later replaces the
				// earlier.
				if (priceInfo.reward_stage_no > 0)
				{
					this.stage_reward_[priceInfo.reward_stage_no - 1] = priceInfo;
				}
				if (priceInfo.chara_diamond_stage_no > 0)
				{
					this.chara_buy_diamond_label_[priceInfo.chara_diamond_stage_no - 1] = label;
				}
				// Dictionary.Add throws if two keys parse to the same label, which aborts the
				// load.
				this.price_info_dic_.Add(label, priceInfo);
			}
			return true;
		}
	}
}
