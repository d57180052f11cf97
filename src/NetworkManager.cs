/*
 * Keeps the game's online state in one scene-level singleton. It logs the player in to Facebook
 * and then Parse, loads the player's and friends' names, icons, app requests and saved play data,
 * and exposes them through static properties that other screens read. Most work runs as coroutines
 * that start an asynchronous Facebook or Parse call and poll a flag or task each frame until it
 * finishes, so a login refresh is a strict chain: reset, me, my icon, friends, app requests, play
 * data. Update drains a queue of app requests to delete and completes logouts raised by an invalid
 * Parse session. Request senders, feed posts, cloud-code calls, a server-time fetch and per-page
 * area rankings share the same static collections.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Parse;
using LitJson;

using Facebook.Unity;

using static app.Network;

namespace app
{
    /// <summary>
    /// Only the instance assigned in Awake becomes instance_. The static entry points that start
    /// coroutines return without effect while instance_ is null.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        //=========================================
        // Inner classes and Delegates
        //=========================================

        //============
        // Delegates
        //============
        public delegate void SendUserSupportCallback (string object_id);
        /// <summary>
        /// Receives whether the cloud function finished without exception, fault or cancellation,
        /// plus the task itself so the caller can read its Result or Exception.
        /// </summary>
        public delegate void CloudCodeCallback (bool success, System.Threading.Tasks.Task<System.Object> ret );

        //===========
        // BaseInfo
        //===========
        public class UserInfo
        {
            /// <summary>
            /// Shared record for the player, app friends and, through the subclass, invitable
            /// friends. Icon stays null until the matching download finishes, and in this class
            /// ParseData is only ever set on Me.
            /// </summary>
            public string UserId;
            public string Name;
            public Sprite Icon;
            public ParseObject ParseData;
        }
        /// <summary>
        /// Built from the invitable-friends listing. InviteToken holds that listing's id, not a
        /// user id, and IconUrl and IconSilhouette come from the embedded picture data, so an icon
        /// can be downloaded without another Graph call.
        /// </summary>
        public class InvitableUserInfo : UserInfo
        {
            public string InviteToken;
            public string IconUrl;
            public bool IconSilhouette; 
        }
        //===========
        // AppRequest
        //===========
        public class RequestInfo
        {
            /// <summary>
            /// Full app-request id as returned by me/apprequests. AppRequest_Delete passes it
            /// straight to the Graph delete call.
            /// </summary>
            public string Id;
            public string SenderId;
            public string SenderName;
            public string Type;
            public string Action;
            public int Num;
            /// <summary>
            /// Parsed from created_time. AppRequest_Refresh compares it with DateTime.Now for the
            /// 30-day cutoff and uses it to keep the newest ask per sender.
            /// </summary>
            public DateTime CreatedTime;

            public RequestInfo() { }
            /// <summary>
            /// Copies every base field so AppRequest_Refresh can parse the common part once and
            /// then wrap it as a HeartInfo or StageUnlockInfo, overwriting Type, Action and Num
            /// afterwards.
            /// </summary>
            public RequestInfo (RequestInfo request)
            {
                Id = request.Id;
                SenderId = request.SenderId;
                SenderName = request.SenderName;
                Type = request.Type;
                Action = request.Action;
                Num = request.Num;
                CreatedTime = request.CreatedTime;
            }
        }
        public class HeartInfo : RequestInfo
        {
            public HeartInfo (RequestInfo request) : base (request) { }
        }
        public class StageUnlockInfo : RequestInfo
        {
            /// <summary>
            /// Read from the unlock_lv field of the request payload. AppRequest_GetCoopUnlockFrends
            /// filters received gifts by it.
            /// </summary>
            public int UnlockLv;
            public StageUnlockInfo (RequestInfo request) : base (request) { }
        }

        /// <summary>
        /// Each member is a separate bit, so several operations can hold the connecting indicator
        /// at once. EnableConnectingUI ORs a bit in or masks it out of connecting_state_, and shows
        /// the indicator while any bit remains set.
        /// </summary>
        public enum ConnectingState : int
        {
            VerifyReceipt   = 1 << 0,
            Facebook        = 1 << 1,
            VersionCheck    = 1 << 2,
            UserSupport     = 1 << 3,
            AppRequest      = 1 << 4,
            CharaCreate     = 1 << 5,
            Rescue          = 1 << 6,
            ClearTokens     = 1 << 7,
        }
        //=========================================
        // Static variables
        //=========================================

        //===========
        // Instance
        //===========
        public static NetworkManager instance_ { get; private set; }

        //===============
        // NetworkParams
        //===============
        public static bool LoggedIn { get; private set; }
        /// <summary>
        /// Replaced wholesale by ResetParam. Code that kept the old Me reference keeps a stale
        /// object, so read the property again after a refresh.
        /// </summary>
        private static UserInfo me_ = new UserInfo ();
        /// <summary>
        /// Keyed by Facebook user id and sorted by key. Iteration order, used when loading icons
        /// and building the Parse query, therefore follows the ids and not the order Facebook
        /// returned them in.
        /// </summary>
        private static SortedDictionary<string, UserInfo> friends_ = new SortedDictionary<string, UserInfo> ();
        /// <summary>
        /// Holds the player and every app friend under the same UserInfo instances as Me and
        /// AppFriends. Dictionary Add throws on a duplicate id, so filling this map relies on
        /// ResetParam having emptied it at the start of each refresh.
        /// </summary>
        private static SortedDictionary<string, UserInfo> all_users_ = new SortedDictionary<string, UserInfo> ();
        /// <summary>
        /// Keyed by display name, with the invite token appended on a clash, not by id.
        /// </summary>
        private static SortedDictionary<string, InvitableUserInfo> invitable_friends_ = new SortedDictionary<string, InvitableUserInfo> ();
        /// <summary>
        /// The four request lists are rebuilt from scratch on each AppRequest_Refresh. Give and ask
        /// are split by the payload's action field, and any action other than ask counts as give.
        /// </summary>
        private static List<HeartInfo> give_hearts_ = new List<HeartInfo> ();
        private static List<HeartInfo> ask_hearts_ = new List<HeartInfo> ();
        private static List<StageUnlockInfo> give_stageunlock_ = new List<StageUnlockInfo> ();
        private static List<StageUnlockInfo> ask_stageunlock_ = new List<StageUnlockInfo> ();
        /// <summary>
        /// Pending deletions, consumed from the front by Update one per frame. An entry is only
        /// taken while FacebookManager.IsApiCalling is false, so a deletion is not started while
        /// another Facebook API call is in flight.
        /// </summary>
        private static List<RequestInfo> delete_requests_ = new List<RequestInfo> ();
        /// <summary>
        /// Maps a Facebook user id to saved play data for the player and for the app friends found
        /// on Parse. The player's entry is the same object as SaveDataManager.PlayData, not a copy.
        /// </summary>
        private static Dictionary<string, PlayDataParam> playdatas_ = new Dictionary<string, PlayDataParam> ();
        /// <summary>
        /// Holds one user id per page of ten stages, naming the page's strongest user, or an empty
        /// string when nobody qualifies. The Old list keeps the previous result so callers can
        /// compare before and after a refresh.
        /// </summary>
        private static List<string> area_rankings_ = new List<string> ();
        private static List<string> area_rankings_old_ = new List<string> ();
        /// <summary>
        /// In this class the three timestamp maps are only filled by RequestedTime_Load and emptied
        /// by the Clear methods. Changes made through the public properties survive a restart only
        /// once RequestedTime_Save is called.
        /// </summary>
        private static Dictionary<string, DateTime> last_life_requested_time_ = new Dictionary<string, DateTime> ();
        private static Dictionary<string, DateTime> last_unlock_requested_time_ = new Dictionary<string, DateTime> ();
        private static Dictionary<string, DateTime> last_invite_requested_time_ = new Dictionary<string, DateTime> ();
        /// <summary>
        /// The private setters let ResetParam swap in fresh collections. Outside code can still add
        /// to and remove from the collections through the getters.
        /// </summary>
        public static UserInfo        Me              { get { return me_; } private set { me_ = value; } }
        public static SortedDictionary<string, UserInfo>
                                      AppFriends      { get { return friends_; } private set { friends_ = value; } }
        public static SortedDictionary<string, UserInfo>
                                      AllUsers        { get { return all_users_; } private set { all_users_ = value; } }
        public static SortedDictionary<string, InvitableUserInfo>
                                      InvitableFriends{ get { return invitable_friends_; } private set { invitable_friends_ = value; } }
        public static List<HeartInfo> GiveHearts      { get { return give_hearts_; } private set { give_hearts_ = value; } }
        public static List<HeartInfo> AskHearts       { get { return ask_hearts_; } private set { ask_hearts_ = value; } }
        public static List<StageUnlockInfo>
                                      GiveStageUnlocks{ get { return give_stageunlock_; } private set { give_stageunlock_ = value; } }
        public static List<StageUnlockInfo>
                                      AskStageUnlocks { get { return ask_stageunlock_; } private set { ask_stageunlock_ = value; } }
        public static List<RequestInfo>
                                      DeleteRequests  { get { return delete_requests_; } private set { delete_requests_ = value; } }
        public static Dictionary<string, PlayDataParam>
                                      PlayDatas       { get { return playdatas_; } private set { playdatas_ = value; } }
        public static List<string>    AreaRankings    { get { return area_rankings_; } private set { area_rankings_ = value; } }
        public static List<string>    AreaRankingsOld { get { return area_rankings_old_; } private set { area_rankings_old_ = value; } }
        public static Dictionary<string, DateTime>
                                      LastLifeRequestedTime   { get { return last_life_requested_time_; } private set { last_life_requested_time_ = value; } }
        public static Dictionary<string, DateTime>
                                      LastUnlockRequestedTime { get { return last_unlock_requested_time_; } private set { last_unlock_requested_time_ = value; } }
        public static Dictionary<string, DateTime>
                                      LastInviteRequestedTime { get { return last_invite_requested_time_; } private set { last_invite_requested_time_ = value; } }
        public static DateTime        LastRefreshedTime   { get { return last_refreshed_time_; } private set { last_refreshed_time_ = value; } }
        private const string SERVERTIME_CLASSNAME = "TimeStamp";
        /// <summary>
        /// UTC time of the last successful friend refresh. It is set to DateTime.MinValue on
        /// failure, so the next RequestRefreshFriends call refreshes at once.
        /// </summary>
        private static DateTime        last_refreshed_time_ = new DateTime();
        /// <summary>
        /// Stays null until MakeServerTime gets an UpdatedAt back from saving the timestamp row.
        /// Once set, this class does not fetch it again and ResetParam leaves it alone.
        /// </summary>
        private static DateTime?       servertime_ = null;
        public static DateTime?        StartupServerTime { get { return servertime_; } }
        /// <summary>
        /// Re-entry guard for MakeServerTime, cleared on both exit paths that follow the point
        /// where it is set.
        /// </summary>
        private static bool servertime_making_ = false;
        /// <summary>
        /// Bitwise OR of the ConnectingState values currently held.
        /// </summary>
        private uint     connecting_state_ = 0;
        public static bool FriendIconLoading { get; private set; }

        // Facebook
        public static bool Logining { get; private set; }
        /// <summary>
        /// Raised once at the end of every Coroutine_Login run that gets past its early guards,
        /// whether or not the login succeeded.
        /// </summary>
        public event FacebookLoginEvent facebook_login_event_;
        public delegate void FacebookLoginEvent ();

        // ParseData
        public static bool PlayDataLoding { get; private set; }
        /// <summary>
        /// True only when the Parse play-data query finished normally. _Coroutine_RefreshFriends
        /// treats this as the sign that the whole login worked.
        /// </summary>
        public static bool PlayDataSuccess { get; private set; }
        /// <summary>
        /// Set when the Parse login or query is canceled. The failure path then logs out without
        /// showing the error dialog.
        /// </summary>
        public static bool PlayDataCancel { get; private set; }

        // Dummy Icon
        [SerializeField] private GameObject connecting_ui_ = null;
        [SerializeField] private Sprite dummy_icon_ = null;
        [SerializeField] private RectTransform dummy_icon_loading_ = null;
        public static Sprite DummyIcon        { get { return instance_ ? instance_.dummy_icon_ : null; } }
        public static RectTransform DummyIconLoading { get { return instance_ ? instance_.dummy_icon_loading_ : null; } }

        /// <summary>
        /// The first silhouette icon downloaded is kept here and reused for every later invitable
        /// friend flagged as a silhouette, which saves one download per such friend.
        /// </summary>
        private static Sprite fb_silhouette_sprite_ = null;

        /// <summary>
        /// True from InvitableFriends_Refresh until the callback reaches a page without a next
        /// link. Coroutine_InvitableFriends_Refresh polls it.
        /// </summary>
        private static bool invitable_frinds_info_loading_ = false;
        /// <summary>
        /// Set while Coroutine_InvitableFriendIcons_Refresh walks the invitable list.
        /// </summary>
        private static bool invitable_frinds_icon_loading_ = false;


        /// <summary>
        /// Raised by HandleInvalidSessionToken, possibly from inside a task continuation. Update
        /// acts on it by logging out of Parse, then raises the second flag so a later Update
        /// finishes with a full Logout.
        /// </summary>
        public static bool invalid_session_token_flag_ = false;
        public static bool invalid_session_token_fb_logout_flag_ = false;


        //=========================================
        // Static methods
        //=========================================
        private void Awake ()
        {
            // A second NetworkManager logs an error and leaves instance_ pointing at the first
            // one. Only the first instance loads the saved request timestamps.
            if (instance_ != null)
            {
                Util.LogError ("NetworkManagerインスタンスは複数生成できません");
                return;
            }
            instance_ = this;

            // Merges persisted request timestamps into the static maps, overwriting entries with
            // the same key.
            RequestedTime_Load ();
        }
        private void Update ()
        {
            if (instance_ == null)
            {
                return;
            }

            //------------
            // AppRequest
            //------------
            if (DeleteRequests.Count > 0 && !FacebookManager.IsApiCalling)
            {
                // Taking only the head each frame spaces deletions out. The entry is dropped as
                // soon as the call is issued, and its result is not checked here.
                AppRequest_Delete (DeleteRequests[0].Id);
                DeleteRequests.RemoveAt (0);
            }

            //-----------
            // Handling
            //-----------
            if (invalid_session_token_flag_)
            {
                // Shows the connecting indicator under the ClearTokens bit. It is released in the
                // second branch below once the logout continuation has set its flag.
                EnableConnectingUI (ConnectingState.ClearTokens, true);
                try
                {
                    // The continuation only sets a flag. The Unity-side logout happens on a later
                    // Update.
                    ParseUser.LogOutAsync ().ContinueWith (t =>
                    {
                        // Task.IsCompleted is also true for faulted and canceled tasks, so the
                        // follow-up logout is requested whatever the outcome.
                        if (t.IsCompleted)
                        {
                            invalid_session_token_fb_logout_flag_ = true;
                        }
                        if (t.IsFaulted)
                        {
                            // Only the first inner exception is logged.
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                ParseException pe = (ParseException) e;
                                Debug.Log (pe.Message);
                                break;
                            }
                        }
                    });
                }
                catch (InvalidOperationException ioe)
                {
                    Debug.Log (ioe.Message);
                }
                // Cleared right after starting the logout, so the logout starts only once for each
                // time the flag is raised.
                invalid_session_token_flag_ = false;
            }
            if (invalid_session_token_fb_logout_flag_)
            {
                // Releases the ClearTokens indicator. Logout then resets all friend and request
                // state, clears auto-login and logs out of Facebook.
                EnableConnectingUI (ConnectingState.ClearTokens, false);
                Logout ();
                invalid_session_token_fb_logout_flag_ = false;
            }
        }

        //==========================================
        // Save, Load, Clear
        //==========================================
        public static void RequestedTime_Save ()
        {
            // Each map is written only when it is non-empty. An empty map is therefore saved as an
            // absent key, and RequestedTime_Load then leaves the in-memory map as it is.
            JsonData json = new JsonData();
            if (LastLifeRequestedTime.Count > 0)
            {
                // Round-trips through a JSON string to turn the dictionary into a JsonData node
                // that can be nested under its key. RequestedTime_Load reads each value back as a
                // string through DateTime.Parse.
                json["LastLifeRequestedTime"] = LitJson.JsonMapper.ToObject<JsonData> (LitJson.JsonMapper.ToJson (LastLifeRequestedTime));
            }
            if (LastUnlockRequestedTime.Count > 0)
            {
                json["LastUnlockRequestedTime"] = LitJson.JsonMapper.ToObject<JsonData> (LitJson.JsonMapper.ToJson (LastUnlockRequestedTime));
            }
            if (LastInviteRequestedTime.Count > 0)
            {
                json["LastInviteRequestedTime"] = LitJson.JsonMapper.ToObject<JsonData> (LitJson.JsonMapper.ToJson (LastInviteRequestedTime));
            }

            // RequestedTime_Load builds the same path expression. The two must stay identical, or
            // saved timestamps will not be found.
            string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32 ("NetwrokRequestedTime") + ".bin";
            string save_json = LitJson.JsonMapper.ToJson (json);
            Util.Log ("Save=" + save_json);
            // Written through Cryptography.Save with Util.GetStrRand as its second argument. Load
            // makes the matching call, so both sides must keep using the same pair.
            Cryptography.Save (path, Util.GetStrRand (), save_json);
        }
        private static void RequestedTime_Load ()
        {
            string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32 ("NetwrokRequestedTime") + ".bin";
            // An empty result means there is nothing to load. Otherwise the loops below add or
            // overwrite keys without clearing existing entries first.
            string json = Cryptography.Load (path, Util.GetStrRand ());
            if (json != string.Empty)
            {
                Util.Log ("Load=" + json);
                JsonData data = LitJson.JsonMapper.ToObject <JsonData> (json);
                if (data.HasKey ("LastLifeRequestedTime"))
                {
                    foreach (string key in data["LastLifeRequestedTime"].Keys)
                    {
                        LastLifeRequestedTime[key] = System.DateTime.Parse ((string)data["LastLifeRequestedTime"][key]);
                        Util.Log ((string)data["LastLifeRequestedTime"][key]);
                    }
                }
                if (data.HasKey ("LastUnlockRequestedTime"))
                {
                    foreach (string key in data["LastUnlockRequestedTime"].Keys)
                    {
                        LastUnlockRequestedTime[key] = System.DateTime.Parse ((string)data["LastUnlockRequestedTime"][key]);
                        Util.Log ((string)data["LastUnlockRequestedTime"][key]);
                    }
                }
                if (data.HasKey ("LastInviteRequestedTime"))
                {
                    foreach (string key in data["LastInviteRequestedTime"].Keys)
                    {
                        LastInviteRequestedTime[key] = System.DateTime.Parse ((string)data["LastInviteRequestedTime"][key]);
                        Util.Log ((string)data["LastInviteRequestedTime"][key]);
                    }
                }
            }
        }
        /// <summary>
        /// With with_save false, the cleared state lives only in memory until the next
        /// RequestedTime_Save.
        /// </summary>
        public static void UnlockRequestedTime_Clear (bool with_save = true)
        {
            LastUnlockRequestedTime.Clear ();
            if (with_save)
            {
                RequestedTime_Save ();
            }
        }
        public static void RequestedTime_Clear (bool with_save = true)
        {
            LastLifeRequestedTime.Clear ();
            LastUnlockRequestedTime.Clear ();
            LastInviteRequestedTime.Clear ();
            if (with_save)
            {
                RequestedTime_Save ();
            }
        }

        //==========================================
        // Servertime
        //==========================================
        public static IEnumerator MakeServerTime ()
        {
            // Runs as a coroutine. It returns at once when another run is active or the time is
            // already known, so repeated starts cost nothing.
            if (servertime_making_)
            {
                yield break;
            }
            if (servertime_ != null)    // もう取得済みなら終了
            {
                yield break;
            }
            servertime_making_ = true;

            // The object id of a timestamp row saved on an earlier run is kept in a plain file.
            // Reusing it updates that row instead of creating a new one on each launch.
            string find_obj_id = null;
            if (System.IO.File.Exists (SaveDataManager.TIMESTAMP_SAVE_PATH))
            {
                System.IO.StreamReader sr = new System.IO.StreamReader (SaveDataManager.TIMESTAMP_SAVE_PATH);
                find_obj_id = sr.ReadToEnd ().Trim ();
                sr.Close ();
            }
            ParseObject timestamp = null;
            bool complete = false;
            bool error_occured = false;
            // The continuation only writes captured locals and sets complete, and the loop below
            // polls complete once per frame.
            if (find_obj_id != null)
            {
                ParseQuery <ParseObject> pq = new ParseQuery <ParseObject> (PlayDataParam.GetTimeStampClassName ());
                var obj_task = pq.WhereEqualTo ("objectId", find_obj_id).FindAsync ();
                obj_task.ContinueWith (s =>
                {
                    // On success the first matching row is taken. If none exists the stored id is
                    // stale, so the file is deleted and a fresh row is created further down.
                    if (s.Exception == null && !s.IsCanceled && !s.IsFaulted)
                    {
                        IEnumerable <ParseObject> parse_objs = s.Result;
                        foreach (ParseObject parse_obj in parse_objs)
                        {
                            timestamp = SaveDataManager.PlayData.ToTimeStampObject (parse_obj);
                            break;
                        }
                        if (timestamp == null)
                        {
                            Util.Log ("TimeStampが存在しない：" + find_obj_id);
                            if (System.IO.File.Exists (SaveDataManager.TIMESTAMP_SAVE_PATH))
                            {
                                System.IO.File.Delete (SaveDataManager.TIMESTAMP_SAVE_PATH);
                            }
                            find_obj_id = null;
                        }
                        else
                        {
                            Util.Log ("TimeStamp取得成功：" + find_obj_id);
                        }
                    }
                    else
                    {
                        // On a network error the whole attempt is abandoned with servertime_ still
                        // null, so a later call can try again.
                        Util.LogWarning ("TimeStamp取得失敗（通信エラー）：" + find_obj_id + "\n" + s.Exception);
                        timestamp = null;
                        error_occured = true;
                    }
                    complete = true;
                });

                while (!complete)
                {
                    yield return null;
                }
                yield return null;
            }
            if (error_occured)
            {
                servertime_making_ = false;
                yield break;
            }

            // サーバータイムスタンプ保存
            if (timestamp == null)
            {
                // With no usable existing row, a fresh timestamp object is built from the local
                // play data.
                timestamp = SaveDataManager.PlayData.ToTimeStampObject ();
            }
            complete = false;
            // Saving the row makes the server stamp UpdatedAt, which is taken as the current
            // server time. For example, a save answered with UpdatedAt 12:00:05 UTC makes
            // StartupServerTime 12:00:05 UTC, whatever the device clock says.
            timestamp.SaveAsync ().ContinueWith (t =>
            {
                complete = true;
                if (timestamp.UpdatedAt != null)
                {
                    servertime_ = timestamp.UpdatedAt;
                    Util.Log ("ServerTime=" + servertime_ + "(local=" + ( ((DateTime)servertime_).ToLocalTime ()) + ")");
                    // A newly created row's id is remembered so it can be written to the file
                    // below.
                    if (find_obj_id == null)
                    {
                        find_obj_id = timestamp.ObjectId;
                    }
                }
                else
                {
                    Util.Log ("No get ServerTime...");
                }
                Util.Log ("servertime_making_=" + servertime_making_);
            });
            while (!complete)
            {
                yield return null;
            }
            // The id file is written only when it is absent, which means on a first run or after a
            // stale id was deleted above. An existing file already holds the id in use.
            if (!File.Exists (SaveDataManager.TIMESTAMP_SAVE_PATH))
            {
                if (!Directory.Exists (SaveDataManager.BASE_PATH))
                {
                    Directory.CreateDirectory (SaveDataManager.BASE_PATH);
                }
                StreamWriter sw = new StreamWriter (SaveDataManager.TIMESTAMP_SAVE_PATH);
                Util.Log ("SaveTimeStamp:" + SaveDataManager.TIMESTAMP_SAVE_PATH + "\n" + find_obj_id);
                sw.Write (find_obj_id);
                sw.Close ();
            }

            servertime_making_ = false;
        }

        //==========================================
        // Facebook
        //==========================================
        public static void RegistLoginButton (Button button)
        {
            button.onClick.AddListener (Login);
        }
        public static void RegistLogoutButton (Button button)
        {
            button.onClick.AddListener (Logout);
        }

        public static void Login ()
        {
            // Starts the login coroutine by name and opens the stage-select waiting screen if that
            // scene is active. Coroutine_Login itself ignores the call when the player is already
            // logged in or a login is in progress.
            if (instance_ == null)
            {
                return;
            }
            instance_.StartCoroutine ("Coroutine_Login");
            if (StageSelectScene.instance_ != null)
            {
                StageSelectScene.instance_.OpenConnectingWait ();
            }
        }
        private IEnumerator Coroutine_Login ()
        {
            if (!instance_)
            {
                yield break;
            }
            if (LoggedIn)
            {
                yield break;
            }
            if (Logining)
            {
                yield break;
            }
            // Holds the Facebook bit of the connecting indicator until the end of the run. Every
            // path below reaches the matching release.
            EnableConnectingUI (ConnectingState.Facebook, true);

            Logining = true;
            bool version_check_success = false;
            bool can_login_version = false;
            // The version check runs first. version_check_success means the server was reached
            // without an exception, can_login_version means the app version is acceptable, and
            // only the second gates the Facebook login.
            yield return StartCoroutine (VersionChecker.CheckVersion (false, true, false,
                (result) =>
                {
                    if (result != NewVersionResult.ConnectionFailed &&
                        result != NewVersionResult.Exception      )
                    {
                        version_check_success = true;
                    }
                    if (VersionChecker.CheckNotNewVersion (result))
                    {
                        can_login_version = true;
                    }
                }
            ));
            Util.Log ("can_login_version=" + can_login_version);
            Util.Log ("version_check_success=" + version_check_success);
            if (can_login_version)
            {
                if (!FacebookManager.IsInitialized)
                {
                    // Initialization is waited for within a 15-second budget built up from
                    // Time.deltaTime, about 900 frames at 60 frames per second. On timeout
                    // Facebook is logged out and the wait stops.
                    FacebookManager.Init ();
                    float timeout_delta = 0;
                    while (FacebookManager.Initializing)
                    {
                        timeout_delta += Time.deltaTime;
                        Util.Log ("FacebookManager.Initializing"+System.DateTime.Now+"/"+timeout_delta);
                        if (timeout_delta > 15)
                        {
                            FacebookManager.Logout ();
                            break;
                        }
                        yield return null;
                    }
                }
                // Without network reachability no login is attempted, and Facebook is logged out
                // instead.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    // Requests the public profile, email and friend-list permissions. A false
                    // return means the login could not be started.
                    if (FacebookManager.Login ("public_profile,email,user_friends"))
                    {
                        // Same 15-second budget as initialization. A user cancel ends the wait
                        // early without a forced logout.
                        float timeout_delta = 0;
                        while (FacebookManager.IsLogining)
                        {
                            timeout_delta += Time.deltaTime;
                            Util.Log ("FacebookManager.IsLogining" + System.DateTime.Now + "/" + timeout_delta);
                            if (timeout_delta > 15)
                            {
                                FacebookManager.Logout ();
                                break;
                            }
                            if (FacebookManager.IsLoginingCancel)
                            {
                                break;
                            }
                            yield return null;
                        }
                    }
                    else
                    {
                        FacebookManager.Logout ();
                    }
                }
                else
                {
                    FacebookManager.Logout();
                }
                Util.Log ("FacebookManager.IsLoggedIn=" + FacebookManager.IsLoggedIn);
                // A Facebook session alone is not enough. _Coroutine_RefreshFriends sets LoggedIn
                // only once the Parse play data also loads.
                if (FacebookManager.IsLoggedIn)
                {
                    // Facebook設定をアカウントに設定 ＆ 取得
                    yield return StartCoroutine(_Coroutine_RefreshFriends ());
                }
                else
                {
                    yield return StartCoroutine(ShowLoginErrorMessage ());
                }
            }
            else
            {
                // The version is not acceptable here, so no Facebook session is kept. The error
                // dialog appears only if the check itself failed; a server that was reached but
                // refused the version gets no dialog here.
                FacebookManager.Logout ();
                if (!version_check_success)
                {
                    yield return StartCoroutine(ShowLoginErrorMessage ());
                }
            }
            // Cleared before the event is raised, so listeners see the final Logining and LoggedIn
            // values.
            Logining = false;
            EnableConnectingUI (ConnectingState.Facebook, false);

            if (facebook_login_event_ != null)
            {
                facebook_login_event_ ();
            }

            // Rankings are recomputed even after a failed login, over whatever PlayDatas holds at
            // that point.
            AreaRanking_Refresh ();

            // 外部IDデータの取得
            // 取得終了で再描画処理が入る
            if (LoggedIn)
            {
                // Icon loads run after the event, one friend at a time, with app friends before
                // invitable friends.
                yield return StartCoroutine (Coroutine_AppFriendIcons_Refresh ());
                yield return StartCoroutine (Coroutine_InvitableFriendIcons_Refresh ());
            }
        }
        private IEnumerator ShowLoginErrorMessage()
        {
            // Reuses the shared confirm dialog from the game canvas and yields every frame until
            // the player closes it. A caller that yields on this coroutine is held until then.
            var ConfirmCommonUI = GameManager.GameCanvas_.ConfirmCommonUI;
            ConfirmCommonUI.IsPlaySE = false;
            ConfirmCommonUI.message_text_.SetLabel  ("MSG_UI_TXT_FB_LOGIN_ERROR");
            ConfirmCommonUI.button_text_.SetLabel   ("MSG_UI_CONFRIM_BTN_CNFRIM");
            ConfirmCommonUI.Activate();
            ConfirmCommonUI.Open();
            while (ConfirmCommonUI.Enable)
            {
                yield return null;
            }
            ConfirmCommonUI.Deactivate();
        }
        /// <summary>
        /// Same dialog flow as the login error but with the network message. It is public, so other
        /// code can yield on it through the instance.
        /// </summary>
        public IEnumerator ShowNetworkErrorMessage()
        {
            var ConfirmCommonUI = GameManager.GameCanvas_.ConfirmCommonUI;
            ConfirmCommonUI.IsPlaySE = false;
            ConfirmCommonUI.message_text_.SetLabel("MSG_UI_NETWORK_CONNECT_ERROR");
            ConfirmCommonUI.button_text_.SetLabel("MSG_UI_CONFRIM_BTN_CNFRIM");
            ConfirmCommonUI.Activate();
            ConfirmCommonUI.Open();
            while (ConfirmCommonUI.Enable)
            {
                yield return null;
            }
            ConfirmCommonUI.Deactivate();
        }
        /// <summary>
        /// Replaces every collection with a new one rather than clearing it, so code that cached an
        /// old reference keeps the old contents. The request timestamp maps and the server time are
        /// left untouched. With PlayDatas now empty, the closing ranking refresh gives an empty id
        /// for every page.
        /// </summary>
        public void ResetParam ()
        {
            Me          = new UserInfo ();
            AppFriends = new SortedDictionary <string, UserInfo> (); 
            AllUsers = new SortedDictionary <string, UserInfo> (); 
            InvitableFriends = new SortedDictionary <string, InvitableUserInfo> (); 
            GiveHearts  = new List <HeartInfo> ();
            AskHearts   = new List <HeartInfo> ();
            GiveStageUnlocks = new List <StageUnlockInfo> ();
            AskStageUnlocks = new List <StageUnlockInfo> ();
            DeleteRequests = new List <RequestInfo> ();
            PlayDatas       = new Dictionary <string, PlayDataParam> ();
            AreaRankings     = new List <string> ();
            AreaRankingsOld  = new List <string> ();
            AreaRanking_Refresh ();
        }

        /// <summary>
        /// Removes the FB_AUTO_LOGIN flag that a successful refresh sets, saves locally and logs
        /// out of Facebook. The Parse user is not logged out here.
        /// </summary>
        public static void Logout ()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.ResetParam ();
            LoggedIn = false;
            SaveDataManager.PlayData.DelFlag (PlayDataParam.Flags.FB_AUTO_LOGIN);
            SaveDataManager.Save (false, false);
            FacebookManager.Logout ();
        }

        //==========================================
        // Friends
        //==========================================

        //-------------
        // Call method
        //-------------
        // 手動更新用（通信中断を伴う）
        public static void RefreshFriends ()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.StartCoroutine ("Coroutine_RefreshFriends");
        }

        // ステージ選択シーンから呼ばれる
        public static void RequestRefreshFriends ()
        {
            if (instance_ == null)
            {
                return;
            }
            if (!LoggedIn)
            {
                return;
            }
            // Allows at most one refresh per five minutes. After a success at 10:00 UTC, calls
            // before 10:05 do nothing. After a failure LastRefreshedTime is MinValue, so the next
            // call refreshes.
            DateTime time = LastRefreshedTime.AddMinutes (5);
            if (DateTime.UtcNow > time)
            {
                Util.Log ("RefreshFriends");
                instance_.StartCoroutine ("Coroutine_RefreshFriends");
            }
        }
     
        // こっちはフレンドアイコン以外をリフレッシュするから全保有者からアイコン読み込む...
        private IEnumerator Coroutine_RefreshFriends ()
        {
            // Runs only for an existing session that is not in the middle of a login. The first
            // login goes through Coroutine_Login instead.
            if (!instance_)
            {
                yield break;
            }
            if (!LoggedIn)
            {
                yield break;
            }
            if (Logining)
            {
                yield break;
            }
            yield return StartCoroutine (_Coroutine_RefreshFriends ());

            AreaRanking_Refresh ();

            if (LoggedIn){
                yield return StartCoroutine (Coroutine_AppFriendIcons_Refresh ());
            }
        }

        private IEnumerator _Coroutine_RefreshFriends ()
        {
            // The steps must keep this order. ResetParam empties the maps the later Add calls
            // fill, AppRequest_Refresh drops requests from senders missing in AppFriends, and the
            // play-data query uses Me.UserId plus the AppFriends keys.
            ResetParam ();
            yield return StartCoroutine (Coroutine_Me_Refresh ());
            yield return StartCoroutine (Coroutine_MeIcon_Refresh ());
            yield return StartCoroutine (Coroutine_AppFriends_Refresh ());
            yield return StartCoroutine (Coroutine_AppRequest_Refresh ());
            yield return StartCoroutine (Coroutine_PlayData_Refresh ());

            // Success is decided by the play-data step alone. A failed earlier Facebook step shows
            // up here only through an empty Me.UserId, which makes the play-data step skip its
            // query.
            if (PlayDataSuccess)
            {
                LoggedIn = true;
                SaveDataManager.PlayData.AddFlag (PlayDataParam.Flags.FB_AUTO_LOGIN);
                SaveDataManager.Save (false, false);
                Util.Log ("LoggedIn!!!");

                if (StageSelectScene.instance_ != null)
                {
                    StageSelectScene.instance_.RefreshFriendIcon ();
                }
                // Stamps the refresh time used by the five-minute limit in RequestRefreshFriends.
                LastRefreshedTime = DateTime.UtcNow;
            }
            else
            {
                LastRefreshedTime = DateTime.MinValue;
                if (PlayDataCancel)
                {
                    Util.Log ("Login Canceled...");
                }
                else
                {
                    Util.Log ("Login Failed...");
                    yield return StartCoroutine(ShowLoginErrorMessage ());
                }
                // Any failure, canceled or not, ends in a full Logout, which resets all
                // collections again.
                Logout ();
            }

            AreaRanking_Refresh ();
        }

        //--------------
        // ParseUpdate
        //--------------
        // ここでパラメータアップロード
        public static void PlayData_Save ()
        {
            // Uploads only when logged in. PlayData_SaveNoLoggedin skips that check, and the login
            // flow calls it before LoggedIn is set.
            if (instance_ == null)
            {
                return;
            }
            if (!LoggedIn)
            {
                return;
            }
            PlayData_SaveNoLoggedin ();
        }
        public static void PlayData_SaveNoLoggedin ()
        {
            if (instance_ == null)
            {
                return;
            }
            // Nothing is uploaded until Me.ParseData exists, and in this class it is only set
            // during Coroutine_PlayData_Refresh.
            if (Me.ParseData != null)
            {
                ParseUser user = ParseUser.CurrentUser;

                // The Facebook id goes into the local data first, so the uploaded row's Id column
                // matches the player. Coroutine_PlayData_Refresh queries on that column.
                SaveDataManager.PlayData.Id = Me.UserId;

                // ToParseObject is given the player's existing row to fill before it is saved.
                // Errors go to HandleParseError using the first inner exception only.
                SaveDataManager.PlayData.ToParseObject(Me.ParseData).SaveAsync().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        Util.Log("Save Upload Exception:" + t.Exception);
                        if (t.Exception != null && t.Exception.InnerExceptions != null)
                        {
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                ParseException pe = (ParseException)e;
                                HandleParseError(pe);
                                break;
                            }
                        }
                    }
                    else if (t.IsFaulted)
                    {
                        Util.Log("Save Upload Faulted");
                        if (t.Exception != null && t.Exception.InnerExceptions != null)
                        {
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                ParseException pe = (ParseException)e;
                                HandleParseError(pe);
                                break;
                            }
                        }
                    }
                    else if (t.IsCanceled)
                    {
                        Util.Log("Save Upload Canceled");
                    }
                    else if (t.IsCompleted)
                    {
                        Util.Log("Save Upload Success.");
                    }
                    Util.Log("servertime_making_=" + servertime_making_);
                });
                Util.Log("Parse Save!!!");
            }
        }

        //--------
        // FB_Me
        //--------
        public static void Me_Refresh ()
        {
            // 日本語フィールド
            string fields = "me";
            // The Japanese locale is requested only when the game language is JP, so names come
            // back localized there.
            if (SaveDataManager.PlayData.Language == LanguageDef.LanguageType.JP)
            {
                fields = "me?locale=ja_JP";
            }

            FacebookManager.ApiGet (fields, (IGraphResult result) =>
            {
                if (result.Error != null)
                {
                    Util.Log (result.Error);
                    Util.Log (result.RawResult);
                    return;
                }
                JsonData json = JsonMapper.ToObject (result.RawResult);
                // Both id and name are required. Without them Me.UserId stays null, and the later
                // play-data step skips its query.
                if (!json.HasKey ("id") || !json.HasKey ("name"))
                {
                    Util.Log ("error! Facebook API get me request, not have [id] or [name] key from dictionary.");
                    return;
                }

                Me.UserId = (string)json ["id"];
                Me.Name = (string)json ["name"];
                SaveDataManager.PlayData.Id = Me.UserId;

                // Registers the same Me object in AllUsers. Add would throw if the id were already
                // there, and ResetParam at the start of a refresh prevents that.
                AllUsers.Add (Me.UserId, Me); 
            });
        }
        private IEnumerator Coroutine_Me_Refresh ()
        {
            Me_Refresh ();
            // Waiting For Callback/Fallback
            while (FacebookManager.IsApiCalling)
            {
                yield return null;
            }
        }

        //--------------
        // FB_Me_Icon
        //--------------
        public static void MeIcon_Refresh ()
        {
            // Asks Graph for a 128 by 128 picture URL, then downloads the picture. The sprite
            // rectangle uses the same fixed size, while friend icons use the texture's own size.
            FacebookManager.ApiGet (FBUtil.GetPictureURL ("me", 128, 128, null), (IGraphResult result) =>
            {
                if (result.Error != null)
                {
                    Util.Log ("api error:" + result.Error);
                    Util.Log (result.RawResult);
                    return;
                }
                FacebookManager.LoadPictureURL (FBUtil.DeserializePictureURLString (result.RawResult), (Texture texture) =>
                {
                    Me.Icon = Sprite.Create ((Texture2D)texture, new Rect (0, 0, 128, 128), default (Vector2));
                });
            });
        }
        private IEnumerator Coroutine_MeIcon_Refresh ()
        {
            // Waits for two phases in turn: first the Graph call for the URL, then the image
            // download started from its callback.
            MeIcon_Refresh ();
            // Waiting For Callback/Fallback
            while (FacebookManager.IsApiCalling)
            {
                yield return null;
            }
            while (FacebookManager.IsPictureLoading)
            {
                yield return null;
            }
        }

        //-------------------
        // FB_AppFriends
        //-------------------
        public static void AppFriends_Refresh ()
        {
            // Returns when Facebook is not logged in, leaving AppFriends empty so the play-data
            // query covers only the player.
            if (!FacebookManager.IsLoggedIn)
            {
                return;
            }

            // 日本語フィールド
            string fields = "me/friends";
            if (SaveDataManager.PlayData.Language == LanguageDef.LanguageType.JP)
            {
                fields = "me/friends?locale=ja_JP";
            }

            FacebookManager.ApiGet (fields, (IGraphResult result) =>
            {
                if (result.Error != null)
                {
                    Util.Log ("api error:" + result.Error);
                    return;
                }
                Util.Log (result.RawResult);
                JsonData json = JsonMapper.ToObject (result.RawResult);
                if (!json.HasKey ("data"))
                {
                    Util.Log ("error! Facebook Api get friend request, not have [data] key from dictionary.");
                    return;
                }

                // Creates one UserInfo per friend and shares it between AppFriends and AllUsers,
                // so an icon set later through one map is seen through the other.
                for (int i = 0; i < json["data"].Count; i++)
                {
                    NetworkManager.UserInfo user_info = new NetworkManager.UserInfo ();
                    string user_id = (string)json ["data"][i]["id"];
                    user_info.UserId = user_id;
                    user_info.Name = (string)json ["data"][i]["name"];
                    AppFriends.Add (user_id, user_info);

                    AllUsers.Add (user_id, user_info); 
                }
            });
        }
        private IEnumerator Coroutine_AppFriends_Refresh ()
        {
            AppFriends_Refresh ();
            // Waiting For Callback/Fallback
            while (FacebookManager.IsApiCalling)
            {
                yield return null;
            }
        }

        //--------------------
        // FB_AppFriends_Icon
        //--------------------
        private static void AppFriendIcon_Refresh (string friend_id)
        {
            // An error, a cancel or an empty response each stop without touching the friend, whose
            // Icon then stays null.
            FacebookManager.ApiGet (FBUtil.GetPictureURL (friend_id, 128, 128, null), (IGraphResult result) =>
            {
                if (result.Error != null)
                {
                    Util.Log ("api error:" + result.Error);
                    Util.Log (result.RawResult);
                    return;
                }
                if (result.Cancelled)
                {
                    Util.Log ("api Cancelled:" + result.Cancelled);
                    Util.Log (result.RawResult);
                    return;
                }
				if (result.RawResult == null || result.RawResult == string.Empty)
				{
					Util.Log ("fbapi result null");
					return;
				}
                FacebookManager.LoadPictureURL (FBUtil.DeserializePictureURLString (result.RawResult), (Texture texture) =>
                {
                    // ResetParam may replace AppFriends while the download runs, so the current
                    // map is checked again before the icon is set.
                    if (AppFriends.ContainsKey (friend_id))
                    {
                        AppFriends[friend_id].Icon = Sprite.Create ((Texture2D)texture, new Rect (0, 0, texture.width, texture.height), default (Vector2));
                    }
                });
            });
        }
        private IEnumerator Coroutine_AppFriendIcons_Refresh () 
        {
            // Loads one friend at a time, waiting for both the Graph call and the image download
            // before moving to the next, so only one picture request from this loop is in flight.
            foreach (string friend_id in AppFriends.Keys)
            {
                AppFriendIcon_Refresh (friend_id);
                // Waiting For Callback/Fallback
                while (FacebookManager.IsApiCalling)
                {
                    yield return null;
                }

                // FacebookManager.ApiGetで呼んだRefPicture読み込み時間もWait
                while (FacebookManager.IsPictureLoading)
                {
                    yield return null;
                }
            }
        }

        //---------------------------
        // FB_AppFriendsInvitable
        //---------------------------
        public static void InvitableFriends_Refresh ()
        {
            // Empties the map and raises the loading flag before requesting the first page. The
            // callback adds each page and follows next links until none remain.
            InvitableFriends.Clear ();
            invitable_frinds_info_loading_ = true;

            // 日本語フィールド
            string fields = "me/invitable_friends?fields=name,picture&limit=100";
            if (SaveDataManager.PlayData.Language == LanguageDef.LanguageType.JP)
            {
                fields = "me/invitable_friends?fields=name,picture&limit=100&locale=ja_JP";
            }

            FacebookManager.ApiGet (
                fields, InvitableFriends_Refresh_Callback
            );
        }
        private static void InvitableFriends_Refresh_Callback (IGraphResult result)
        {
            if (result.Error != null)
            {
                Util.Log ("api error:" + result.Error);
            }
            Util.Log (result.RawResult);

            JsonData json = JsonMapper.ToObject (result.RawResult);
            for (int i = 0; i < json["data"].Count; i++)
            {
                NetworkManager.InvitableUserInfo invitable_user_info = new NetworkManager.InvitableUserInfo ();
                invitable_user_info.InviteToken = (string)json ["data"][i]["id"];
                invitable_user_info.Name = (string)json ["data"][i]["name"];

                // The icon URL and silhouette flag come from the nested picture object requested
                // through fields=name,picture, so no separate picture call is needed per friend.
                invitable_user_info.IconUrl = (string)json ["data"][i]["picture"]["data"]["url"];
                invitable_user_info.IconSilhouette = (bool)json ["data"][i]["picture"]["data"]["is_silhouette"];

                // Keyed by display name; a second friend with the same name gets the invite token appended.
                string invitable_key = invitable_user_info.Name;
                // For example, with two friends both named Ann, the first is stored under Ann and
                // the second under Ann followed by its invite token.
                if (InvitableFriends.ContainsKey (invitable_key))
                {
                    invitable_key = invitable_user_info.Name + invitable_user_info.InviteToken;
                }
                InvitableFriends.Add (invitable_key, invitable_user_info);
            }

            // ページングがある場合
            if (json.HasKey ("next"))
            {
                // The next URL goes back into ApiGet with this same method as the callback, so
                // pages chain until one lacks the key. Only then is the loading flag cleared.
                string url = (string)json ["next"];
                FacebookManager.ApiGet (url, InvitableFriends_Refresh_Callback);
            }
            else
            {
                invitable_frinds_info_loading_ = false;
            }
        }
        /// <summary>
        /// Polls the paging flag rather than IsApiCalling, because the callback may issue further
        /// requests for later pages.
        /// </summary>
        private static System.Collections.IEnumerator Coroutine_InvitableFriends_Refresh ()
        {
            InvitableFriends_Refresh ();
            // Waiting For Callback/Fallback
            while (invitable_frinds_info_loading_)
            {
                yield return null;
            }
        }
        //-----------------------------
        // FB_AppFriendsInvitableIcons
        //-----------------------------
        public static void InvitableFriendIcons_Refresh ()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.StartCoroutine ("Coroutine_InvitableFriendIcons_Refresh");
        }
        private static void InvitableFriendIcon_Refresh (NetworkManager.InvitableUserInfo invitable_user_info)
        {
            // Silhouette entries reuse the cached sprite once one exists. Otherwise the picture
            // URL from the listing is downloaded, and if it was a silhouette it becomes the cached
            // sprite.
            if (invitable_user_info.IconSilhouette && fb_silhouette_sprite_ != null)
            {
                invitable_user_info.Icon = fb_silhouette_sprite_;
            }
            else
            {
                FacebookManager.LoadPictureURL (invitable_user_info.IconUrl, (Texture texture) =>
                {
                    invitable_user_info.Icon = Sprite.Create ((Texture2D)texture, new Rect (0, 0, texture.width, texture.height), default (Vector2));
                    Util.Log (invitable_user_info.Name + "/w=" + texture.width + ",h=" + texture.height);
                    if (invitable_user_info.IconSilhouette && fb_silhouette_sprite_ == null)
                    {
                        fb_silhouette_sprite_ = invitable_user_info.Icon;
                    }
                });
            }
        }
        private static IEnumerator Coroutine_InvitableFriendIcons_Refresh () 
        {
            invitable_frinds_icon_loading_ = true;
            foreach (string key in InvitableFriends.Keys)
            {
                NetworkManager.InvitableUserInfo invitable_friend_info = InvitableFriends[key];
                InvitableFriendIcon_Refresh (invitable_friend_info);
                // Waits until the icon is assigned before moving on, so invitable icons load one
                // at a time in key order.
                while (invitable_friend_info.Icon == null)
                {
                    yield return null;
                }
            }
            invitable_frinds_icon_loading_ = false;
        }

        //-------------
        // FB_Request
        //-------------

        // あげる系
        public static void AppRequest_GiveHeart (string friend_id, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            // Single-recipient overload that wraps the id in an array. Multiple ids are sent
            // comma-joined in one request.
            string[] array = { friend_id };
            NetworkManager.AppRequest_GiveHeart (array, num, callback);
        }
        public static void AppRequest_GiveHeart (string[] friend_ids, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string title = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_LIFE_GIVE");
            string message = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_LIFE_GIVE_MESSAGE");

            // The JSON payload travels in the request's data field. On the receiving side,
            // AppRequest_Refresh reads type, action and num from it, defaulting num to 1 when it
            // is absent.
            JsonData jdata = new JsonData ();
            jdata["action"] = "give";
            jdata["type"] = "heart";
            jdata["num"] = num;
            FacebookManager.AppRequest (
                message,
                string.Join (",", friend_ids),
                null,
                jdata.ToJson (),
                title,
                callback
            );
        }

        // もらう系
        public static void AppRequest_AskHeart (string friend_id, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string[] array = { friend_id };
            NetworkManager.AppRequest_AskHeart (array, num, callback);
        }
        public static void AppRequest_AskHeart (string[] friend_ids, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string title = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_LIFE_REQUEST");
            string message = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_LIFE_REQUEST_MESSAGE");

            JsonData jdata = new JsonData ();
            // Same payload shape as the give request, but with action ask. On receipt it lands in
            // AskHearts, which keeps only the newest ask per sender within 30 days.
            jdata["action"] = "ask";
            jdata["type"] = "heart";
            jdata["num"] = num;
            FacebookManager.AppRequest (
                message,
                string.Join (",", friend_ids),
                null,
                jdata.ToJson (),
                title,
                callback
            );
        }

        // Unlock -- the stage give ----------------------

        // あげる系
        public static void AppRequest_GiveStageUnlock (string friend_id, int unlock_lv, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string[] array = { friend_id };
            NetworkManager.AppRequest_GiveStageUnlock (array, unlock_lv, num, callback);
        }
        // Answers an ask: gives its sender the unlock level and count asked for
        public static void AppRequest_GiveStageUnlock (StageUnlockInfo ask, FacebookDelegate <IAppRequestResult> callback = null)
        {
            NetworkManager.AppRequest_GiveStageUnlock (ask.SenderId, ask.UnlockLv, ask.Num, callback);
        }
        public static void AppRequest_GiveStageUnlock (string[] friend_ids, int unlock_lv, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string title = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_STAGE_UNLOCK_GIVE");
            string message = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_STAGE_UNLOCK_GIVE_MESSAGE");

            // Stage-unlock payloads also carry unlock_lv, which AppRequest_Refresh reads for every
            // stage_unlock request.
            JsonData jdata = new JsonData ();
            jdata["action"] = "give";
            jdata["type"] = "stage_unlock";
            jdata["unlock_lv"] = unlock_lv;
            jdata["num"] = num;
            FacebookManager.AppRequest (
                message,
                string.Join (",", friend_ids),
                null,
                jdata.ToJson (),
                title,
                callback
            );
        }

        // もらう系
        public static void AppRequest_AskStageUnlock (string friend_id, int unlock_lv, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string[] array = { friend_id };
            NetworkManager.AppRequest_AskStageUnlock (array, unlock_lv, num, callback);
        }
        public static void AppRequest_AskStageUnlock (string[] friend_ids, int unlock_lv, int num = 1, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string title = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_STAGE_UNLOCK_REQUEST");
            string message = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_STAGE_UNLOCK_REQUEST_MESSAGE");

            JsonData jdata = new JsonData ();
            jdata["action"] = "ask";
            jdata["type"] = "stage_unlock";
            jdata["unlock_lv"] = unlock_lv;
            jdata["num"] = num;
            FacebookManager.AppRequest (
                message,
                string.Join (",", friend_ids),
                null,
                jdata.ToJson (),
                title,
                callback
            );
        }

        // 招待系
        public static void AppRequest_InviteFriends (string[] friend_ids, FacebookDelegate <IAppRequestResult> callback = null)
        {
            string title = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_FRIEND_INVITE");
            string message = TextManager.GetText ("MSG_UI_FB_REQUEST_TXT_FRIEND_INVITE_MESSAGE");

            // Invites carry type friend, which AppRequest_Refresh matches as neither heart nor
            // stage_unlock, so a received invite stays out of all four lists.
            JsonData jdata = new JsonData ();
            jdata["action"] = "invite";
            jdata["type"] = "friend";
            jdata["num"] = 1;
            FacebookManager.AppRequest (
                message,
                string.Join (",", friend_ids),
                null,
                jdata.ToJson (),
                title,
                callback
            );
        }

        // その2種
        // idは完全なrequest id
        public static void AppRequest_Delete (string id, FacebookDelegate <IGraphResult> callback = null)
        {
            // Deletes at once. The RequestInfo overload below only queues the request for Update.
            FacebookManager.ApiDel (id, callback);
        }
        public static void AppRequest_Delete (RequestInfo request_info)
        {
            // Queued, so deletions happen on later frames, one per frame.
            DeleteRequests.Add (request_info);
        }

        // upate削除リクエストを送ってしまっているかもしれないので注意ですね
        public static void AppRequest_Refresh ()
        {
            // Rebuilds the four request lists from the player's pending app requests. Entries
            // without a data field are skipped and left on the server. Entries from anyone not in
            // AppFriends are queued for deletion, and unknown types are ignored.
            FacebookManager.ApiGet ("me/apprequests?fields=data,from,id", (IGraphResult result) =>
            {
                if (result.Error != null)
                {
                    Util.Log ("api error:" + result.Error);
                    return;
                }
                Util.Log (result.RawResult);
                // Holds the newest ask-heart per sender seen so far in this pass, used to keep
                // only one ask per friend.
                Dictionary <string, HeartInfo> real_ask_heart_info = new Dictionary <string, HeartInfo>();
                GiveHearts.Clear ();
                AskHearts.Clear ();
                GiveStageUnlocks.Clear ();
                AskStageUnlocks.Clear ();

                JsonData json = JsonMapper.ToObject (result.RawResult);
                if (!json.HasKey ("data"))
                {
                    Util.Log ("error! Facebook Api get me apprequest, not have [data] key from dictionary.");
                    return;
                }

                for (int i = 0; i < json["data"].Count; i ++)
                {
                    Util.Log (i);
                    Util.Log (JsonMapper.ToJson (json["data"][i]));

                    string request_id     = (string)json ["data"][i] ["id"];
                    string request_from_id = (string)json ["data"][i] ["from"] ["id"];
                    string request_from_name = (string)json ["data"][i] ["from"] ["name"];
                    string request_created_time = (string)json ["data"][i]["created_time"];
                    if (json ["data"][i].HasKey ("data"))
                    {
                        RequestInfo info = new RequestInfo ();
                        info.Id = request_id;
                        info.SenderId = request_from_id;
                        info.SenderName = request_from_name;
                        info.CreatedTime = DateTime.Parse (request_created_time);
                        if (!AppFriends.ContainsKey (request_from_id))
                        {
                            // リクエストしてきたIDが外部友達に含まれない場合、ゴミリクエストなので削除して終了
                            Util.Log ("Not Frind Request:" + info.Id + "/" + request_from_id + "=" + request_from_name);
                            DeleteRequests.Add (info);
                            continue;
                        }
                        Util.Log ((string)json["data"][i]["data"]);
                        JsonData data_json = JsonMapper.ToObject ((string)json["data"][i]["data"]);
                        string request_type   = data_json.HasKey ("type")   ? (string)data_json ["type"]   : string.Empty;
                        string request_action = data_json.HasKey ("action") ? (string)data_json ["action"] : string.Empty;
                        // A missing type or action becomes an empty string. An empty action takes
                        // the non-ask branch below, so such a heart is listed as given.
                        int    request_num = data_json.HasKey ("num") ? (int)data_json ["num"] : 1;

                        // type:heart action:give receiver:user_id
                        // type:heart action:ask  receiver:own_id（コマンドは常に自分が受け取る側として認識）
                        if (request_type == "heart")
                        {
                            HeartInfo heart_info = new HeartInfo (info);
                            heart_info.Type = request_type;
                            heart_info.Action = request_action;
                            heart_info.Num = request_num;

                            // Hearts older than 30 days by the device clock are queued for
                            // deletion instead of being listed. A request created 31 days ago has
                            // TotalDays 31 and is deleted; one from 29.5 days ago is kept. Stage
                            // unlocks have no such age limit.
                            TimeSpan time_span = DateTime.Now - info.CreatedTime;
                            if (time_span.TotalDays < 30)
                            {
                                if (request_action == "ask")
                                {
                                    bool is_ask_add = true;
                                    // For a repeated ask from the same sender, a later one
                                    // replaces the listed one, which is removed and queued for
                                    // deletion. Otherwise the new one is queued for deletion and
                                    // never listed. Asks from day 1 and day 3 keep day 3 in either
                                    // arrival order.
                                    if (real_ask_heart_info.ContainsKey (request_from_id))
                                    {
                                        //時間が新しいものに置き換え
                                        if (real_ask_heart_info [request_from_id].CreatedTime < heart_info.CreatedTime)
                                        {
                                            AskHearts.Remove (real_ask_heart_info [request_from_id]);
                                            DeleteRequests.Add (real_ask_heart_info[request_from_id]);
                                        }
                                        else
                                        {
                                            // 古いほうを削除
                                            is_ask_add = false;
                                            AskHearts.Remove (heart_info);
                                            DeleteRequests.Add (heart_info);
                                        }
                                    }
                                    if (is_ask_add)
                                    {
                                        AskHearts.Add (heart_info);
                                        real_ask_heart_info [request_from_id] = heart_info;
                                    }
                                }
                                else
                                {
                                    GiveHearts.Add (heart_info);
                                }
                            }
                            else
                            {
                                DeleteRequests.Add (heart_info);
                            }
                        }
                        else if (request_type == "stage_unlock")
                        {
                            StageUnlockInfo stage_unlock_info = new StageUnlockInfo (info);
                            stage_unlock_info.Type = request_type;
                            stage_unlock_info.Action = request_action;
                            stage_unlock_info.Num = request_num;
                            stage_unlock_info.UnlockLv = (int)data_json["unlock_lv"];

                            // Stage-unlock asks and gifts are listed as they come, with no age
                            // check and no per-sender deduplication.
                            if (request_action == "ask")
                            {
                                AskStageUnlocks.Add (stage_unlock_info);
                            }
                            else
                            {
                                GiveStageUnlocks.Add (stage_unlock_info);
                            }
                        }
                    }
                }
            });
        }
        private IEnumerator Coroutine_AppRequest_Refresh ()
        {
            AppRequest_Refresh ();
            // Waiting For Callback/Fallback
            while (FacebookManager.IsApiCalling)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Returns the distinct sender ids of received unlock gifts for one level, in list order.
        /// Gifts from A (level 2), B (level 2), A (level 2) and C (level 3) give [A, B] for level
        /// 2.
        /// </summary>
        public static List<string> AppRequest_GetCoopUnlockFrends (int unlock_lv)
        {
            List<string> ids = new List<string> ();
            foreach (StageUnlockInfo unlock in GiveStageUnlocks)
            {
                if (unlock_lv == unlock.UnlockLv && !ids.Contains(unlock.SenderId))
                {
                    ids.Add (unlock.SenderId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Queues every received unlock gift for deletion and empties the list right away, so the
        /// local list is empty before the queued deletions run in Update.
        /// </summary>
        public static void AppRequest_RemoveCoopUnlockFrends ()
        {
            foreach (StageUnlockInfo unlock in GiveStageUnlocks)
            {
                AppRequest_Delete (unlock);
            }
            GiveStageUnlocks.Clear ();
        }

        /// <summary>
        /// Queues the entries of all four lists for deletion through the Update queue and empties
        /// each list immediately.
        /// </summary>
        public static void AppRequest_RemoveAll ()
        {
            foreach (HeartInfo heart in GiveHearts)
            {
                AppRequest_Delete (heart);
            }
            GiveHearts.Clear ();
            foreach (HeartInfo heart in AskHearts)
            {
                AppRequest_Delete (heart);
            }
            AskHearts.Clear ();
            foreach (StageUnlockInfo unlock in GiveStageUnlocks)
            {
                AppRequest_Delete (unlock);
            }
            GiveStageUnlocks.Clear ();
            foreach (StageUnlockInfo unlock in AskStageUnlocks)
            {
                AppRequest_Delete (unlock);
            }
            AskStageUnlocks.Clear ();
        }


        // name:ゲーム名（モロバレしても表示される）
        // discription:フィードの内容
        private static void Feed (string name, string discription, string picture_url, FacebookDelegate <IShareResult> callback = null)
        {
            FacebookManager.Feed (
                GameManager.GetOfficialSiteURL (),
                name,       
                GameManager.GetOfficialSiteURL (),
                discription,         
                picture_url,           
                callback
            );
        }

        public static void Feed_HiScore (int stage_no, int score, FacebookDelegate <IShareResult> callback = null)
        {
            string name_txt         = TextManager.GetText ("MSG_UI_TITLE");
            // The stage number and score fill the placeholders of the localized format string. The
            // icon URL comes from ShareLinkIconDef for a fixed label.
            string discription_txt  = string.Format (TextManager.GetText ("MSG_UI_FB_SHARE_TXT_HISCORE"), stage_no, score);
            string picture_url      = ShareLinkIconDef.GetShareLinkIconURL (3037587850u);
            Feed (name_txt, discription_txt, picture_url, callback);
        }

        public static void Feed_UnlockStage (int stage_no, FacebookDelegate <IShareResult> callback = null)
        {
            string name_txt         = TextManager.GetText ("MSG_UI_TITLE");
            string discription_txt  = string.Format (TextManager.GetText ("MSG_UI_FB_SHARE_TXT_STAGE_UNLOCK"), stage_no);
            string picture_url      = ShareLinkIconDef.GetShareLinkIconURL (3241158658u);
            Feed (name_txt, discription_txt, picture_url, callback);
        }
        public static void Feed_PurchaseChara (PlayerID playerid, FacebookDelegate <IShareResult> callback = null)
        {
            // playerid indexes both the chara name label table and the feed icon label table, so
            // both need an entry for every PlayerID passed here.
            string chara_name_txt   = TextManager.GetText (GameParameter.CHARA_NAME_LABELS [(int) playerid]);
            string name_txt         = TextManager.GetText ("MSG_UI_TITLE");
            string discription_txt  = string.Format (TextManager.GetText ("MSG_UI_FB_SHARE_TXT_CHARA_PURCHASE"), chara_name_txt);
            string picture_url      = ShareLinkIconDef.GetShareLinkIconURL (ShareLinkIconDef.FEED_CHRARA_ICON_LABELS [(int) playerid]);
            Feed (name_txt, discription_txt, picture_url, callback);
        }

        public static void Feed_Reward ()
        {
            // Grants the share reward only when its price entry is a coin amount, then saves.
            // Other price types grant nothing here.
            PriceManager.PriceInfo info = PriceManager.GetPriceInfo (PriceLabelDef.PRICE_REWARD_FB_SHARE);
            if (info.IsCoin)
            {
                SaveDataManager.instance_.AddCoin (info.Value);
                SaveDataManager.Save (true, false);
            }
        }

        // userid送って保存したらobjectid返すだけ
        public IEnumerator SendUserSupport (UnityAction <string> callback)
        {
            // Saves a support row that anyone can read but no one can write publicly. It waits for
            // the save to end in any state, then hands the row's ObjectId to the callback.
            ParseObject usersupport_data = SaveDataManager.PlayData.ToUserSupportObject ();

            // ACLせってー
            ParseACL acl = new ParseACL ();
            acl.PublicReadAccess = true;
            acl.PublicWriteAccess = false;
            usersupport_data.ACL = acl;

            bool checked_ = false;
            Task task = usersupport_data.SaveAsync ().ContinueWith (
                s =>
                {
                    checked_ = true;
                }
            );

            while (true)
            {
                if (checked_)
                {
                    break;
                }
                yield return null;
            }

            callback (usersupport_data.ObjectId);
        }

        //--------
        // Ranking_AreaRanking
        //--------
        private static string CalcPageAreaRanking (int page)
        {
            // Page n covers stages n*10 to n*10+9. For example, page 2 covers stages 20 to 29,
            // with stage_end 30.
            int stage_begin = page * 10;
            int stage_end = stage_begin + 10;

            // 全ユーザー総当たりでページ内にランクがあるか調べて、あったらページ効果に貯める
            // もし同じ結果の場合は合計値にする

            // 最終的なランキングデータ
            Dictionary <string, int> rank_sum_by_user = new Dictionary <string, int> ();
            // Sums each user's ranks over the page's stages. Only users with loaded play data
            // whose CurrentStageIdx is at or past stage_end count, and a user missing from a
            // stage's ranking adds nothing for that stage.
            for (int stage = stage_begin; stage < stage_end; stage ++)
            {
                List <HiScoreFrame.RankingData> rank = HiScoreFrame.MakeRankng (stage);
                foreach (var ranking_data in rank)
                {
                    if (!PlayDatas.ContainsKey (ranking_data.userid))
                    {
                        continue;
                    }
                    if (PlayDatas[ranking_data.userid].CurrentStageIdx < stage_end)
                    {
                        // 同じページのユーザーではないので足しこまない
                        continue;
                    }
                    if (rank_sum_by_user.ContainsKey (ranking_data.userid))
                    {
                        rank_sum_by_user [ranking_data.userid] += ranking_data.rank;
                    }
                    else
                    {
                        rank_sum_by_user [ranking_data.userid] = ranking_data.rank;
                    }
                }
            }

            // 一番強いやつを探す
            string strong_user_id = string.Empty;
            // The lowest rank sum wins. If stage 20 ranks X 1 and Y 2, and stage 21 ranks X 2 and
            // Y 1, both sum to 3; the tie goes to Y if Y is the player, otherwise to whichever was
            // enumerated first. With no qualifying user the result is an empty string.
            int strong_element_rank = -1;
            foreach (string user_id in rank_sum_by_user.Keys)
            {
                if (strong_element_rank < 0 || strong_element_rank > rank_sum_by_user [user_id])
                {
                    strong_element_rank = rank_sum_by_user [user_id];
                    strong_user_id = user_id;
                }
                // 優劣が同じ場合は自分を優先
                else if (strong_element_rank == rank_sum_by_user [user_id]
                    && user_id == Me.UserId)
                {
                    strong_element_rank = rank_sum_by_user [user_id];
                    strong_user_id = user_id;
                }
            }

            return strong_user_id;
        }
        public static void AreaRanking_Refresh ()
        {
            // Snapshots the current rankings into AreaRankingsOld before recomputing. The page
            // count uses integer division, so with 95 stages there are 9 pages and stages 90 to 94
            // are not ranked.
            AreaRankingsOld = new List <string> (AreaRankings);
            AreaRankings.Clear ();
            for (int page = 0; page < GameManager.StageNum / 10; page ++)
            {
                string strong_user_id = CalcPageAreaRanking (page);
                AreaRankings.Add (strong_user_id);
            }
            // On the first computation there is no earlier result, so the old list is made equal
            // to the new one and no change shows.
            if (AreaRankingsOld.Count <= 0)
            {
                AreaRankingsOld = new List <string> (AreaRankings);
            }
        }
        public static void AreaRanking_Flip ()
        {
            // Makes both properties refer to the same list. The next AreaRanking_Refresh copies it
            // before clearing, so the snapshot survives.
            AreaRankingsOld = AreaRankings;
        }

        //============
        // AreaRanks
        //============
        public static bool ExistsMessageRequests()
        {
            // Counts the requests that need the player's attention. Received hearts count only
            // while life is below maximum, all ask-hearts and ask-unlocks count, and received
            // unlock gifts do not.
            int massege_num = 0;
            if (!SaveDataManager.PlayData.IsLifeMax())
            {
                massege_num += GiveHearts.Count;
            }
            massege_num += AskHearts.Count;
            massege_num += AskStageUnlocks.Count;
            if (massege_num > 0)
            {
                return true;
            }
            return false;
        }




        //-------------
        // ParseObject
        //-------------
        public static void PlayData_Refresh ()
        {
            if (instance_ == null)
            {
                return;
            }
            instance_.StartCoroutine ("Coroutine_PlayData_Refresh");
        }
        private static IEnumerator Coroutine_PlayData_Refresh ()
        {
            // The flags are reset at the start, so a caller polling PlayDataLoding reads only the
            // outcome of this run.
            PlayDataLoding      = true;
            PlayDataSuccess     = false;
            PlayDataCancel      = false;

            Util.Log ("Parse logInTask");
            // Reuses an existing Parse session. Otherwise it logs in to Parse with the Facebook id
            // and access token, and the loop polls until the task reaches any final state.
            ParseUser user = ParseUser.CurrentUser;
            if (user == null)
            {
                var logInTask = ParseFacebookUtils.LogInAsync (FacebookManager.UserId,
                                                                       FacebookManager.AccessToken,
                                                                       DateTime.Now
                );

                while (!logInTask.IsCompleted && !logInTask.IsCanceled && !logInTask.IsFaulted)
                {
                    yield return null;
                }

                Util.Log ("Parse logInTask Callback");

                if (logInTask.IsCompleted)
                {
                    Util.Log ("logInTask.IsCompleted");
                }
                // A cancel sets PlayDataCancel so the caller logs out without the error dialog. A
                // fault clears the user, and only a clean finish takes the task result.
                if (logInTask.IsCanceled)
                {
                    PlayDataCancel = true;
                    Util.Log ("logInTask.IsCanceled");
                }
                if (logInTask.IsFaulted)
                {
                    PlayDataCancel = false;
                    user = null;
                    Util.Log ("logInTask.IsFaulted");
                }
                else if (!PlayDataCancel)
                {
                    user = logInTask.Result;
                    Util.Log ("Parse loginTask End.");
                }
                else
                {
                    user = null;
                }
            }

            // The play-data query needs both a Parse user and a Facebook id for the player.
            // Without them PlayDataSuccess stays false.
            if (user != null && Me.UserId != null && Me.UserId != string.Empty)
            {
                // Queries the player's id first, then every app friend's. A player P with friends
                // A and B gives [P, A, B].
                string [] userids = new string [AppFriends.Keys.Count + 1];
                userids [0] = Me.UserId;
                AppFriends.Keys.CopyTo (userids, 1);

				Util.Log ("Parse loadTask");
				var loadTask = ParseObject.GetQuery(PlayDataParam.GetParseClassName()).WhereContainedIn("Id", userids).FindAsync();

				while (!loadTask.IsCompleted && !loadTask.IsCanceled && !loadTask.IsFaulted)
				{
					yield return null;
				}

				Util.Log ("Parse loadTask Callback");

				if (loadTask.IsCompleted)
				{
					Util.Log("loadTask.IsCompleted");
				}
				if (loadTask.IsCanceled)
				{
					PlayDataCancel = true;
					Util.Log("loadTask.IsCanceled");
				}
				if (loadTask.IsFaulted)
				{
					Util.Log("loadTask.IsFaulted");
				}
                // Only a normal finish counts as success. A canceled or faulted query leaves
                // PlayDataSuccess false.
                if (loadTask.IsCompleted && !loadTask.IsCanceled && !loadTask.IsFaulted)
				{
					IEnumerable <ParseObject> objs = loadTask.Result;
					foreach (var obj in objs)
					{
						if (!obj.ContainsKey("Id"))
						{
							Util.Log ("error! not has [Id] from PlayData.");
							continue;
						}
						string id = (string)obj["Id"];
                        Util.Log ("[start]" + id);

                        // The player's row is merged into the local save, and the merged result is
                        // uploaded at once. PlayDatas then points at the local object itself, not
                        // at the server data.
                        if (id == Me.UserId)
						{
                            Util.Log ("[Me]Parse SaveData");

							Me.ParseData = obj;
							var server_data = new PlayDataParam(obj);

							// 端末とサーバー版のSave Objをマージ
							SaveDataManager.PlayData.Merge(server_data);

							PlayData_SaveNoLoggedin();

							PlayDatas[id] = SaveDataManager.PlayData;
						}
						else
						{
							// Each friend's row becomes its own PlayDataParam, which the area
							// rankings read.
							PlayDatas[id] = new PlayDataParam(obj);
						}
                        Util.Log ("[end]" + id);
					}

					// When the player has no row yet, one is created from the local save and
					// uploaded, so later saves through PlayData_SaveNoLoggedin update it.
					if (Me.ParseData == null)
					{
                        Util.Log ("[Me]No SaveData");
                        Me.ParseData = SaveDataManager.PlayData.ToParseObject ();
						PlayData_SaveNoLoggedin ();
						PlayDatas[Me.UserId] = SaveDataManager.PlayData;
					}
					Util.Log ("Parse loadTask End.");
                    // Success is reported even when no friend rows came back; only the query
                    // outcome matters.
                    PlayDataSuccess = true;
                }
            }
            PlayDataLoding = false;
        }


        //=========================================
        // Member methods
        //=========================================
        void ShareScreenShot()
        {
            string file_name = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";
            string texturePath = System.IO.Path.Combine(Application.persistentDataPath, file_name);
            string textureName = texturePath;

            Util.Log("texture_path:" + texturePath);

            // textureの親ディレクトリがなかったら作る
            string dirpath = System.IO.Path.GetDirectoryName(texturePath);
            Util.Log("dir:" + dirpath);

            if (!string.IsNullOrEmpty(dirpath) && !System.IO.Directory.Exists(dirpath))
            {
                System.IO.Directory.CreateDirectory(dirpath);
                Util.Log("CreateDir:" + dirpath);
            }

            Util.Log("Capture:" + texturePath);
            Application.CaptureScreenshot(file_name);

            string url = Application.streamingAssetsPath + "/pic_0n.png";
            
            WWW wwwObj = new WWW(url);

            WWWForm wwwForm = new WWWForm();
            wwwForm.AddBinaryData("image", wwwObj.bytes, file_name);
            wwwForm.AddField("name", file_name);
        }


        IEnumerator test()
        {
            
            yield return null;
        }


        /// <summary>
        /// With Facebook (2) and ClearTokens (128) held, connecting_state_ is 130. Releasing
        /// Facebook leaves 128, so the indicator stays up until ClearTokens is released too.
        /// SetActive is called only when visibility actually changes.
        /// </summary>
        public static void EnableConnectingUI (ConnectingState state, bool enable = true)
        {
            if (enable)
            {
                instance_.connecting_state_ |= (uint) state;
            }
            else
            {
                instance_.connecting_state_ &= (~(uint) state);
            }

            // stateが0の場合は非表示、0以外の場合は表示
            if (instance_.connecting_state_ != 0)
            {
                if (!instance_.connecting_ui_.activeSelf)
                {
                    instance_.connecting_ui_.SetActive (true);
                    Util.Log ("Connecting/ON");
                }
            }
            else
            {
                if (instance_.connecting_ui_.activeSelf)
                {
                    instance_.connecting_ui_.SetActive (false);
                    Util.Log ("Connecting/OFF");
                }
            }
        }
        /// <summary>
        /// Returns false without an instance; otherwise true while any ConnectingState bit is held.
        /// </summary>
        public static bool IsEnableConnectingUI ()
        {
            if (instance_ == null)
            {
                return false;
            }

            return instance_.connecting_state_ != 0;
        }

        //==========================================
        // Cloud App - Another Network Methods
        //==========================================
        //--------------
        // Call method
        //--------------
        public static void CallCloudCodeUseDiamond (string user_id, uint price_label, bool check_only, CloudCodeCallback callback = null)
        {
            Util.Log ("call cloud code [UseDiamond]...");
            bool is_catch = false;
			// is_buy is sent as true for a fixed set of price labels and false for all others.
			// platform is always sent as and.
			if (price_label == 1403421219u ||
				price_label == 2933247361u ||
				price_label == 1900109492u ||
				price_label == 3644122262u ||
				price_label == 3443383515u)
            {
                is_catch = true;
            }

            IDictionary<string, object> parameters = new Dictionary<string, object> {
                {"objectId", user_id},
                {"diamond_label", price_label},
                {"platform", "and"},
                {"check_only", check_only},
                {"is_buy", is_catch}
            };

            CallCloudCode ("UseDiamond", parameters);
        }
        public static void CallCloudCode (string call_function, IDictionary <string, object> args, CloudCodeCallback callback = null)
        {
            Util.Log ("call cloud code [" + call_function + "]...");

            // GameManager.CheckThrough gates every cloud call. When it returns false the call is
            // dropped, and any callback is never invoked.
            if (!GameManager.CheckThrough ())
            {
                return;
            }
            var task = ParseCloud.CallFunctionAsync <System.Object>(call_function, args);
            task.ContinueWith (
                t =>
                {
                    // An exception is checked first and reported as failure. Faulted and canceled
                    // tasks also count as failure, and only a completed task reports success, with
                    // its result available through t.Result.
                    if (t.Exception != null)
                    {
                        Util.Log ("CloudCode Exception:" + t.Exception);
                        if (callback != null)
                        {
                            callback (false, t);
                        }
                        return;
                    }
                    if (t.IsFaulted)
                    {
                        Util.Log ("CloudCode Faulted");
                        if (callback != null)
                        {
                            callback (false, t);
                        }
                    }
                    else if (t.IsCanceled)
                    {
                        Util.Log ("CloudCode Canceled");
                        if (callback != null)
                        {
                            callback (false, t);
                        }
                    }
                    else if (t.IsCompleted)
                    {
                        Util.Log ("CloudCode Success:" + t.Result);
                        if (callback != null)
                        {
                            callback (true, t);
                        }
                    }
                }
            );
        }

        //==========================================
        // Parse Error Handling
        //==========================================
        public static void HandleParseError (ParseException e)
        {
            if (e == null)
            {
                return;
            }
            Util.Log ("Handle ParseError!");
            // Only an invalid session token triggers recovery; every other Parse error code is
            // ignored here.
            switch (e.Code)
            {
                case ParseException.ErrorCode.InvalidSessionToken:
                    HandleInvalidSessionToken ();
                    break;
                default:
                    break;
            }
        }

        // 無効なセッショントークンが戻って来た場合
        private static void HandleInvalidSessionToken ()
        {
            Util.Log ("clear ParseSessionToken cache.");
            // Only raises the flag. Update performs the Parse and Facebook logout on a later
            // frame.
            invalid_session_token_flag_ = true;
        }
    }
}
