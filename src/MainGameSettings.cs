/*
 * Keeps one shared settings object whose balance values live in a nested class that XML
 * serialization can write to and read from a file. Callers must run CreateInstance before
 * Initialize or Rule. Initialize returns false when no instance exists; otherwise it sets the
 * target frame rate. The private Read_ writes the passed-in defaults to the file when it is
 * missing, then deserializes the file back into the same reference, with Write_ creating the
 * directory and file.
 */
using System.IO;
using System.Xml;
using UnityEngine;
using System.Xml.Serialization;

namespace app
{
    public class MainGameSettings
    {
        //==============================================================================================================
        // マルチトンからのインスタンス作成
        static public MainGameSettings instance { get; private set; }
        /// <summary>
        /// Creates the instance only on the first call, so repeated calls keep the existing object
        /// and its rule values.
        /// </summary>
        static public void CreateInstance() { if (instance == null) instance = new MainGameSettings(); }
        /// <summary>
        /// After this, Rule throws a NullReferenceException and Initialize returns false until
        /// CreateInstance runs again.
        /// </summary>
        static public void DestroyInstance() { instance = null; }

        public MainGameSettings() { }

        //==============================================================================================================
        // XmlElementAttributeはデシリアライズしたときにこの名前に入れて呼び出してくれるっぽい
        public class RuleSettings
        {
            /// <summary>
            /// Each ElementName is the tag used in the XML file. Renaming one makes older files'
            /// elements go unmatched, so that field keeps its initializer value. Any element
            /// missing from a file also leaves that field at the value shown here.
            /// </summary>
            [XmlElementAttribute(ElementName = "連鎖とみなすフレーム数")]
            public int	chain_timer                     = 100;
            [XmlElementAttribute(ElementName = "連鎖成立時のスコア倍率増分")]
            public float	chain_score_mag                 = 0.5f;
            [XmlElementAttribute(ElementName = "連鎖成立時のスコア倍率上限")]
            public float	chain_score_mag_cap             = 5.0f;
            [XmlElementAttribute(ElementName = "アイテム「スコアプラス」でのスコア加算倍率")]
            public float	score_plus_add_ratio            = 0.25f;
            [XmlElementAttribute(ElementName = "最高速度の加速量")]
            public float	max_speed_add					= 0.003f;
            [XmlElementAttribute(ElementName = "フィーバーゲージ量")]
            public float	fever_gage_max					= 540;
            [XmlElementAttribute(ElementName = "アイテム：フィーバープラスの延長時間")]
            public float	fever_plus_time_frame			= 300;
            [XmlElementAttribute(ElementName = "ログインステージのゲージ量")]
            public float	login_stage_gage_max			= 1200;

            [XmlElementAttribute(ElementName = "豚の貯金箱出現ステージクリア数")]
            public float	gimmick_pig_spawn_stage_count	= 10;
            [XmlElementAttribute(ElementName = "豚の貯金箱出現確率（0～1.0）")]
            public float	gimmick_pig_spawn_per			= 0.2f;
            [XmlElementAttribute(ElementName = "豚の貯金箱出現開始ステージ")]
            public int	gimmick_pig_spawn_unlock_stage	= 10;

            [XmlElementAttribute(ElementName = "コイン出現ステージクリア数")]
            public float gimmick_coin_spawn_stage_count = 3;
            [XmlElementAttribute(ElementName = "コイン出現確率（0～1.0）")]
            public float gimmick_coin_spawn_per = 0.2f;
            [XmlElementAttribute(ElementName = "コイン出現開始ステージ")]
            public int gimmick_coin_spawn_unlock_stage = 5;
            [XmlElementAttribute(ElementName = "フィーバーフルーツ出現開始ステージ")]
            public int gimmick_fever_fruits_spawn_unlock_stage = 4;

            [XmlElementAttribute(ElementName = "エクセレント→グレート評価へのマイナス値")]
            public int		wave_end_rank_great				= 3;
            [XmlElementAttribute(ElementName = "エクセレント→グッド評価へのマイナス値")]
            public int		wave_end_rank_good				= 6;
            [XmlElementAttribute(ElementName = "エクセレント評価時のボーナススコア")]
            public int		rank_excellent_bonus_score		= 1000;
            [XmlElementAttribute(ElementName = "グレート評価時のボーナススコア")]
            public int		rank_great_bonus_score			= 500;
            [XmlElementAttribute(ElementName = "グッド評価時のボーナススコア")]
            public int		rank_good_bonus_score			= 100;
            [XmlElementAttribute(ElementName = "エクセレント評価時のフィーバーフルーツ出現増加")]
            public float	rank_excellent_add_fever_rate	= 0.2f;
            [XmlElementAttribute(ElementName = "グレート評価時のフィーバーフルーツ出現増加")]
            public float	rank_great_add_fever_rate		= 0.15f;
            [XmlElementAttribute(ElementName = "グッド評価時のフィーバーフルーツ出現増加")]
            public float	rank_good_add_fever_rate		= 0.1f;
            [XmlElementAttribute(ElementName = "評価無し時のフィーバーフルーツ出現増加")]
            public float	rank_none_add_fever_rate		= 0.05f;
            [XmlElementAttribute(ElementName = "固定加算のフィーバーフルーツ出現増加")]
            public float	rank_fix_add_fever_rate = 0.2f;
        }
        //==============================================================================================================
        // バランス調整用
        private RuleSettings rule = new RuleSettings();
        /// <summary>
        /// Reads through the static instance with no null check, so it needs CreateInstance to have
        /// run first.
        /// </summary>
        static public RuleSettings Rule { get { return instance.rule; } }
		//==============================================================================================================
		// 初期化
		static public bool Initialize()
		{
            // Returns false without touching the frame rate when no instance has been created.
            if (instance == null) return false;

            return instance.Initialize_();
		}

		//==============================================================================================================
		private bool Initialize_()
		{
			// 起動時のターゲットを60FPS
			UnityEngine.Application.targetFrameRate = 60;

            return true;
		}

		//==============================================================================================================
		private void Read_<T>(string filepath, ref T ins)
		{
            // When the file is missing, the caller's current values are written out first, so the
            // following read returns an object equal to those defaults and creates the settings
            // file on first run.
            if (!File.Exists(filepath)) Write_<T>(filepath, ref ins);

            // Checked again because the write may not have produced the file, in which case ins
            // keeps the caller's values.
            if (File.Exists( filepath ))
			{
				// ファイルは存在する
				XmlSerializer serializer	= new XmlSerializer( typeof( T ) );
				// FileMode.Open requires the file to exist, which the check above establishes.
				FileStream stream	= new FileStream( filepath, FileMode.Open );
				XmlReaderSettings settings	= new XmlReaderSettings();
				// With DTD processing prohibited, a file that contains a DTD makes the read throw
				// an XmlException rather than load.
				settings.DtdProcessing	= DtdProcessing.Prohibit;
				settings.XmlResolver	= null;
				XmlReader reader	= XmlReader.Create( stream, settings );
				// The deserialized object replaces the caller's reference rather than being merged
				// into it, so field values come only from the file or from the RuleSettings
				// initializers.
				ins = (T)serializer.Deserialize( reader );

				reader.Close();
				stream.Close();
			}
		}

        //==============================================================================================================
        private void Write_<T>(string filepath, ref T ins)
        {
            // The directory is created first because StreamWriter cannot create missing
            // directories.
            var dir = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            XmlSerializer serializer    = new XmlSerializer(typeof(T));
            // StreamWriter with only a path replaces any existing file's contents.
            StreamWriter stream         = new StreamWriter(filepath);
            serializer.Serialize(stream, ins);

            stream.Close();
        }
    }
}
