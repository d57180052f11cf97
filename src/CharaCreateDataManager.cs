/*
 * Keeps the player's own character-creation slots in memory, persists them as an encrypted JSON
 * file, and syncs them, friends' slots and other users' slots with Parse. A single MonoBehaviour
 * instance holds the lists, and most static accessors read it through instance_, returning null,
 * zero or false when it is not set. Awake loads the local file, which pads or trims the slot list
 * to the owned slot count. Server work runs as coroutines that start a Parse task and poll a flag
 * each frame until its continuation has run. Preset slots are static, so they can be read without
 * an instance, and they fill whatever the rescue queue still needs after friend and other-user
 * slots.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace app {
// 作りスロット管理マネージャークラス
internal class CharaCreateDataManager : MonoBehaviour
{
    public static CharaCreateDataManager instance_ { get; private set; }
    // 作りスロットの上限数
    public const int CHARA_CREATE_DATA_MAX = 2;
    // プリセットデータファイルパス（Resourcesフォルダ内のパス）
    const string CHARACREATE_PRESETDATAS_RESOURCE_PATH = "Params/CharaCreate/CharaCreatePresetDatas";
    // 作りスロットダウンロード処理コールバック
    static Action<CharaCreateDataParam> download_callback_ = null;

    // マイ作りスロットデータ
    List<CharaCreateDataParam> my_datas_ = new List<CharaCreateDataParam>();
    // フレンド作りスロットデータ
    List<CharaCreateDataParam> friend_datas_ = new List<CharaCreateDataParam>();
    // 他ユーザー作りスロットデータ
    List<CharaCreateDataParam> other_datas_ = new List<CharaCreateDataParam>();
    // プリセット作りスロットデータ
    static List<CharaCreateDataParam> preset_datas_ = new List<CharaCreateDataParam>();
    // マイ作りスロットデータ（Parseオブジェクト）
    Dictionary<string, Parse.ParseObject> my_data_objects_ = new Dictionary<string, Parse.ParseObject>();

    // 初期化
    void Awake()
    {
        // A second instance logs an error and returns, leaving instance_ on the first instance and
        // skipping Load for itself.
        if (instance_ != null)
        {
            Util.LogError("CharaCreateDataManagerインスタンスは複数生成できません");
            return;
        }
        instance_ = this;

        // Load needs instance_, so it must run after instance_ is assigned.
        Load();
    }

    // 作りスロット保持数を取得する
    public static int CHARA_CREATE_DATA_NUM
    {
        get
        {
            // Owned slot count comes from the save data, so Load and the expand calls track it
            // rather than CHARA_CREATE_DATA_MAX.
            return SaveDataManager.instance_.GetCharaCreateNum();
        }
    }

    // マイ作りスロットデータを取得する
    public static CharaCreateDataParam GetMyData( int index )
    {
        if (instance_ == null)
        {
            return null;
        }

        // An index at or beyond Count gives null rather than an exception.
        if (instance_.my_datas_.Count <= index)
        {
            return null;
        }

        return instance_.my_datas_[index];
    }

    // マイ作りスロットデータ数を取得
    public static int GetMyDataNum()
    {
        if (instance_ == null)
        {
            return 0;
        }

        return instance_.my_datas_.Count;
    }

    // フレンド作りスロットデータを取得する
    public static CharaCreateDataParam GetFriendData( int index )
    {
        if (instance_ == null)
        {
            return null;
        }

        if (instance_.friend_datas_.Count <= index)
        {
            return null;
        }

        return instance_.friend_datas_[index];
    }

    // フレンド作りスロットデータ数を取得
    public static int GetFriendDataNum()
    {
        if (instance_ == null)
        {
            return 0;
        }

        return instance_.friend_datas_.Count;
    }

    // 他ユーザー作りスロットデータを取得する
    public static CharaCreateDataParam GetOtherData( int index )
    {
        if (instance_ == null)
        {
            return null;
        }

        if (instance_.other_datas_.Count <= index)
        {
            return null;
        }

        return instance_.other_datas_[index];
    }

    // 他ユーザー作りスロットデータ数を取得
    public static int GetOtherDataNum()
    {
        if (instance_ == null)
        {
            return 0;
        }

        return instance_.other_datas_.Count;
    }

    // プリセット作りスロットデータを取得する
    public static CharaCreateDataParam GetPresetData( int index )
    {
        // Preset data is static and needs no instance, so only the range is checked here.
        if (preset_datas_.Count <= index)
        {
            return null;
        }

        return preset_datas_[index];
    }

    // プリセット作りスロットデータ数を取得
    public static int GetPresetDataNum()
    {
        return preset_datas_.Count;
    }

    // プリセットデータの読み込み処理
    static void LoadPresetDatas(string json)
    {
        // The list is cleared first, so an empty string or JSON without the PresetDatas key leaves
        // no presets.
        preset_datas_.Clear();

        Util.Log("CharaCreatePresetDatas Load=" + json);

        if (json != string.Empty)
        {
            JsonData jd = LitJson.JsonMapper.ToObject<JsonData>(json);
            if (jd.HasKey("PresetDatas"))
            {
                // The subtree is serialized back to text and mapped again so LitJson can build
                // typed CharaCreateDataParam objects from the generic JsonData.
                preset_datas_ = LitJson.JsonMapper.ToObject<List<CharaCreateDataParam>>(LitJson.JsonMapper.ToJson(jd["PresetDatas"]));
            }
        }
    }

    // プリセットデータの読み込み処理
    public static bool LoadPresetDatas()
    {
        // 読み込みファイルの作成
        TextAsset file = Resources.Load(CHARACREATE_PRESETDATAS_RESOURCE_PATH) as TextAsset;
        // A missing resource returns false without touching the current presets.
        if (file == null)
        {
            return false;
        }
        byte[] file_bytes = file.bytes;

        // 暗号化の解除
        string str = Cryptography.DecryptForSavedBytes(file_bytes, Util.GetStrRand());

        // 読み込み
        LoadPresetDatas(str);

        // True means only that the file was found; parsing may still have produced an empty list.
        return true;
    }

    // 保存処理
    public static bool Save()
    {
        if (instance_ == null)
        {
            return false;
        }

        // ゲーム開始時のストレージ容量をチェック
        if (!SaveDataManager.CheckStorageEmpty(true))
        {
            // When the storage check fails, nothing is written and the file keeps its previous
            // contents.
            return false;
        }

        // 作りスロットのIDを設定
        instance_.my_datas_.ForEach(a => a.FriendId = (NetworkManager.LoggedIn ? NetworkManager.Me.UserId : null));
        // Jsonデータの作成
        JsonData jd = new JsonData();
        // マイ作りデータ
        if (instance_.my_datas_.Count > 0)
        {
            // The MyDatas key is written only when there is at least one slot, which matches
            // Load's HasKey check.
            jd["MyDatas"] = LitJson.JsonMapper.ToObject<JsonData>(LitJson.JsonMapper.ToJson(instance_.my_datas_));
        }

        // Jsonデータの保存
        string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("CharaCreateDatas") + ".bin";
        string json = LitJson.JsonMapper.ToJson(jd);
        Util.Log("CharaCreateDatas Save=" + json);
        Cryptography.Save(path, Util.GetStrRand(), json);

        return true;
    }

    // 読み込み処理
    public static bool Load()
    {
        if (instance_ == null)
        {
            return false;
        }

        string path = SaveDataManager.BASE_PATH + "/" + Util.StringToUInt32("CharaCreateDatas") + ".bin";
        // Load uses the same key argument as Save; an empty result is treated as no saved file.
        string str = Cryptography.Load(path, Util.GetStrRand());

        instance_.my_datas_.Clear();
        if (str != string.Empty)
        {
            Util.Log("CharaCreateDatas Load=" + str);
            JsonData jd = LitJson.JsonMapper.ToObject<JsonData>(str);
            // マイ作りデータ
            if (jd.HasKey("MyDatas"))
            {
                // The list is replaced by a new one from the JSON, so references taken to the old
                // list no longer see changes.
                instance_.my_datas_ = LitJson.JsonMapper.ToObject<List<CharaCreateDataParam>>(LitJson.JsonMapper.ToJson(jd["MyDatas"]));
                for (int i=0; i<instance_.my_datas_.Count; ++i)
                {
                    if (instance_.my_datas_[i] == null)
                    {
                        continue;
                    }
                    // Null entries are skipped here but kept in the list, so they still count
                    // toward the trim or pad below.
                    instance_.my_datas_[i].Param.Expand();
                }
            }

            // 作りデータを最大数に合わせる
            if (instance_.my_datas_.Count > CHARA_CREATE_DATA_NUM)
            {
                instance_.my_datas_ = instance_.my_datas_.GetRange(0, CHARA_CREATE_DATA_NUM);
            }
            else
            {
                ExpandCharaCreateData(CHARA_CREATE_DATA_NUM);
            }
        }
        else
        {
            // No saved data gives a full set of fresh slots.
            ExpandCharaCreateData(CHARA_CREATE_DATA_NUM);
        }

        return true;
    }

    // 作りスロットを増やす
    public static bool ExpandCharaCreateData(int num)
    {
        if (instance_ == null)
        {
            return false;
        }

        // Only appends until Count reaches num; a num at or below Count adds and removes nothing.
        for (int i=instance_.my_datas_.Count; i<num; ++i)
        {
            CharaCreateDataParam data = new CharaCreateDataParam();
            // Index is the slot's list position at creation and later decides the sort order after
            // a server load.
            data.Index = i;
            instance_.my_datas_.Add(data);
            Util.Log("CharaCreateDataManger.ExpandCharaCreateData()/count=" + instance_.my_datas_.Count);
        }

        return true;
    }

    // 自分の作りスロットのParseIDを取得する
    static string[] ComputeMyCharaCreateDataIds()
    {
        if (instance_ == null)
        {
            return null;
        }

        List<string> ids = new List<string>();
        foreach (CharaCreateDataParam data in instance_.my_datas_)
        {
            // Slots not yet saved to the server add their null or empty ParseId as it is.
            ids.Add(data.ParseId);
        }

        return ids.ToArray();
    }

    // 友達の作りスロットのFacebookIDを取得する
    static string[] ComputeFriendIds()
    {
        if (instance_ == null)
        {
            return null;
        }

        List<string> ids = new List<string>();
        // Logged out yields an empty array, and the friend load then skips its query.
        if (NetworkManager.LoggedIn)
        {
            foreach (string key in NetworkManager.AppFriends.Keys)
            {
                ids.Add(key);
            }
        }

        return ids.ToArray();
    }

    // サーバーに作りスロット情報を保存する
    public static void SaveMyDatasForServer()
    {
        if (instance_ == null)
        {
            return;
        }
        instance_.StartCoroutine(instance_.Coroutine_SaveMyDatasForServer());
    }

    // サーバーから作りデータ情報を取得する
    public static void LoadMyDatasFromServer( bool overwrite_data )
    {
        if (instance_ == null)
        {
            return;
        }
        instance_.StartCoroutine(instance_.Coroutine_LoadMyDatasFromServer(overwrite_data));
    }

    // サーバーから端末落ち救済用に作りスロット情報を取得する
    public static void LoadRescueCharaCreateData(UnityEngine.Events.UnityAction callback)
    {
        if (instance_ == null)
        {
            return;
        }
        instance_.StartCoroutine(instance_.Coroutine_LoadRescueCharaCreateData(callback));
    }

    // 作りスロットを条件指定してクエリに入れる
    public static Parse.ParseQuery<Parse.ParseObject> CreateContainedInQuery(string key, string[] values)
    {
        // Only records whose Version equals the current version match, so friend lists skip
        // older-format slots.
        return Parse.ParseObject.GetQuery(CharaCreateDataParam.GetParseClassName())
            .WhereContainedIn(key, values)
            .WhereEqualTo("Version", CharaCreateDataParam.NowVersion());
    }

    // 作りスロットを条件指定してクエリに入れる
    // マイデータ用（Versionを見ない）
    public static Parse.ParseQuery<Parse.ParseObject> CreateContainedInQueryMyData(string key, string[] values)
    {
        // No version filter, so the player's own slots are found even when saved in an older
        // format.
        return Parse.ParseObject.GetQuery(CharaCreateDataParam.GetParseClassName())
            .WhereContainedIn(key, values);
    }

    // サーバーから全作りスロットを取得するクエリを作る
    public static Parse.ParseQuery<Parse.ParseObject> CreateOrderByUpdatedAtQuery()
    {
        // No version filter here, and results come back sorted by updatedAt.
        return Parse.ParseObject.GetQuery(CharaCreateDataParam.GetParseClassName())
            .OrderBy("updatedAt");
    }

    // サーバーに作りスロット情報を保存する
    IEnumerator Coroutine_SaveForServer( CharaCreateDataParam chara_create_data )
    {
        // FriendId is stamped again on each server save so the record carries the current login.
        chara_create_data.FriendId = NetworkManager.LoggedIn ? NetworkManager.Me.UserId : null;
        // 更新確認
        Parse.ParseObject parseobj = null;
        // A cached ParseObject is updated in place so the save updates that server record;
        // otherwise a new object is built.
        if (!string.IsNullOrEmpty(chara_create_data.ParseId) && my_data_objects_.ContainsKey(chara_create_data.ParseId))
        {
            parseobj = my_data_objects_[chara_create_data.ParseId];
            chara_create_data.ToParseObject(parseobj);
        }
        else
        {
            parseobj = chara_create_data.ToParseObject();
        }
        bool save_finish = false;
        if (parseobj != null)
        {
            Util.Log("CharaCreateSave Start.");
            // The coroutine cannot await the task, so the continuation sets save_finish and the
            // loop below yields a frame at a time until it does.
            parseobj.SaveAsync().ContinueWith(t => 
            {
            	bool is_success = true;
            	bool is_cancel = false;
            
                if (t.IsCompleted)
                {
                    Util.Log("CharaCreateSave IsCompleted");
                }

                if (t.IsCanceled)
                {
                    is_success = false;
                    is_cancel = true;
                    Util.Log("CharaCreateSave IsCanceled");
                }

                if (t.IsFaulted)
                {
                    is_success = false;
                    is_cancel = false;
                    Util.Log("CharaCreateSave IsFaulted");
                }

                if (t.Exception != null)
                {
                    Util.Log(t.Exception);
                }
                else
                {
                    Util.Log("ServerSave:ObjectId=" + parseobj.ObjectId);
                    Util.Log("ServerSave:ParseId=" + parseobj["ParseId"]);
                    Util.Log("chara_create_data.ParseId=" + chara_create_data.ParseId);
                    // On failure ParseId stays as it was, so a new slot remains without a server
                    // id.
                    if (is_success)
                    {
                        // Caching the object under its new id lets the next save of this slot
                        // reuse it instead of creating another record.
                        chara_create_data.ParseId = parseobj.ObjectId;
                        my_data_objects_[chara_create_data.ParseId] = parseobj;
                    }
                }
                save_finish = true;
            });
            while (!save_finish)
            {
                yield return null;
            }
        }
        else
        {
            Util.Log("CharaCreateSave Not Started. (ParseObject is null...)");
        }
        Util.Log("CharaCreateSave End.");
    }

    // サーバーに作りスロット情報を保存する
    public IEnumerator Coroutine_SaveMyDatasForServer()
    {
        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, true);

        Util.Log("Coroutine_SaveMyDatasForServer Start!!!");
        List<CharaCreateDataParam> server_unsaved_datas = new List<CharaCreateDataParam>();
        foreach (CharaCreateDataParam my_data in my_datas_)
        {
            // A slot with no id, or an id with no cached object from this session, has its id
            // cleared so it is saved as a new record.
            if (string.IsNullOrEmpty(my_data.ParseId) || !my_data_objects_.ContainsKey(my_data.ParseId))
            {
                my_data.ParseId = null;
                server_unsaved_datas.Add(my_data);
            }
            // Saves run one after another; each waits for the previous task to finish.
            yield return StartCoroutine(Coroutine_SaveForServer(my_data));
        }
        // The local file is written after the first pass so it keeps the ObjectIds just assigned.
        Save();

        foreach (CharaCreateDataParam server_unsaved_data in server_unsaved_datas)
        {
            Util.Log("server_unsaved_data:" + server_unsaved_data.ParseId);
            // Only new slots that now have an ObjectId are sent again, and because they are now
            // cached, this second save updates the same record.
            if(!string.IsNullOrEmpty(server_unsaved_data.ParseId))
            yield return StartCoroutine(Coroutine_SaveForServer(server_unsaved_data));
        }

        Util.Log("Coroutine_SaveMyDatasForServer End!!!");

        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, false);
    }

    /// <summary>
    /// Each optional target is filled only when given: receive_datas gets one new param per result
    /// with ParseId set to the ObjectId, receive_data_objects is keyed by ObjectId, and ids in
    /// ignore_parse_ids are skipped for both.
    /// </summary>
    static IEnumerator Coroutine_LoadFromServer(Parse.ParseQuery<Parse.ParseObject> parse_query, List<CharaCreateDataParam> receive_datas = null, Dictionary<string, Parse.ParseObject> receive_data_objects = null, List<string> ignore_parse_ids = null)
    {
        if (instance_ == null)
        {
            // Without an instance there is nothing to wait on, and the caller resumes at once.
            yield break;
        }
        bool is_end = false;
        parse_query.FindAsync().ContinueWith(s => 
        {
            Util.Log("CharaCreateLoad Callback"); 
            bool is_success = true;
            bool is_cancel = false;
            if (s.IsCompleted)
            {
                Util.Log("CharaCreateLoad IsCompleted");
            }

            if (s.IsCanceled)
            {
                is_success = false;
                is_cancel = true;
                Util.Log("CharaCreateLoad IsCanceled");
            }
            
            if (s.IsFaulted)
            {
                is_success = false;
                Util.Log("CharaCreateLoad IsFaulted");
            }
            
            if (s.Exception != null)
            {
                Util.Log(s.Exception);
            }
            else
            {
                // On a cancelled or faulted query nothing is added, so callers see their lists as
                // they left them.
                if (is_success)
                {
                    IEnumerable<Parse.ParseObject> results = s.Result;
                    foreach (Parse.ParseObject data in results)
                    {
                        string parse_id = data.ObjectId;
                        Util.Log("[start]" + parse_id);
                        if (ignore_parse_ids != null && ignore_parse_ids.Contains(parse_id))
                        {
                            Util.Log("CharaCreateLoad Ignore:" + parse_id);
                        }
                        else
                        {
                            if (receive_datas != null)
                            {
                                CharaCreateDataParam param = new CharaCreateDataParam(data);
                                param.ParseId = data.ObjectId;
                                receive_datas.Add(param);
                            }
                            if (receive_data_objects != null)
                            {
                                receive_data_objects[data.ObjectId] = data;
                            }
                        }
                        Util.Log("[end]" + parse_id);
                    }
                    Util.Log("CharaCreateLoad Success.");
                }
                else if (is_cancel)
                {
                    Util.Log("CharaCreateLoad Cancel.");
                }
                else
                {
                    Util.Log("CharaCreateLoad Faild.");
                }
            }
            Util.Log("CharaCreateLoad End.");
            is_end = true;
        });
        // This wait matches the one in Coroutine_SaveForServer: yield each frame until the
        // continuation flags completion.
        while (!is_end)
        {
            yield return null;
        }
    }

    // サーバーからマイ作りスロット情報を取得する
    public IEnumerator Coroutine_LoadMyDatasFromServer( bool overwrite_data = true )
    {
        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, true);

        Util.Log("Coroutine_LoadMyDatasFromServer Start!!!");
        // A shallow copy of the slot list is kept so it can be restored if the server returns
        // nothing.
        List<CharaCreateDataParam> backup = new List<CharaCreateDataParam>(instance_.my_datas_);
        // The query is built from the current ids before the list is cleared below; building it
        // afterwards would give an empty id array.
        Parse.ParseQuery<Parse.ParseObject> query = CreateContainedInQueryMyData("ParseId", ComputeMyCharaCreateDataIds());
        if (overwrite_data)
        {
            instance_.my_datas_.Clear();
            // Overwrite mode replaces local slots with server copies and refreshes the object
            // cache.
            yield return StartCoroutine(Coroutine_LoadFromServer(query, receive_datas: instance_.my_datas_, receive_data_objects: instance_.my_data_objects_));
        }
        else
        {
            // Without overwrite only the ParseObject cache is refreshed, so the local slots are
            // kept and later saves update their records.
            yield return StartCoroutine(Coroutine_LoadFromServer(query, receive_data_objects: instance_.my_data_objects_));
        }

        // Without overwrite the existing slots also take this branch and are sorted, renumbered
        // and saved.
        if (instance_.my_datas_.Count > 0)
        {
            instance_.my_datas_.Sort(delegate(CharaCreateDataParam a, CharaCreateDataParam b) {
                // Ascending by Index; the loop then renumbers, so server Index values 1 and 3
                // become 0 and 1.
                return a.Index - b.Index;
            });
            for (int i=0; i<instance_.my_datas_.Count; ++i)
            {
                instance_.my_datas_[i].Index = i;
            }
            // Slot count is not trimmed or padded here, so it can differ from the owned count
            // until the next Load.
            Save();
        }
        else
        {
            // An empty result, including a failed query, restores the previous slots.
            instance_.my_datas_ = backup;
        }

        Util.Log("Coroutine_LoadMyDatasFromServer End!!!");

        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, false);
    }

    // サーバーからフレンド作りスロット情報を取得する
    public IEnumerator Coroutine_LoadFriendDatasFromServer()
    {
        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, true);

        Util.Log("Coroutine_LoadFriendDatasFromServer Start!!!");
        // The list is cleared even when no query runs, so having no friends leaves it empty.
        instance_.friend_datas_.Clear();
        string[] friend_ids = ComputeFriendIds();
        if (friend_ids.Length > 0)
        {
            Parse.ParseQuery<Parse.ParseObject> query = CreateContainedInQuery("FriendId", friend_ids);
            yield return StartCoroutine(Coroutine_LoadFromServer(query, instance_.friend_datas_));
        }
        else
        {
            Util.Log("Coroutine_LoadFriendDatasFromServer No Friends...");
        }

        Util.Log("Coroutine_LoadFriendDatasFromServer End!!!");

        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, false);
    }

    // サーバーから他人の作りスロット情報を取得する
    public IEnumerator Coroutine_LoadOtherDatasFromServer()
    {
        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, true);

        Util.Log("Coroutine_LoadOtherDatasFromServer Start!!!");
        instance_.other_datas_.Clear();
        Parse.ParseQuery<Parse.ParseObject> query = CreateOrderByUpdatedAtQuery();
        // Other-user slots are loaded without a version filter or an ignore list, so they can
        // include the player's own records.
        yield return StartCoroutine(Coroutine_LoadFromServer(query, instance_.other_datas_));

        Util.Log("Coroutine_LoadOtherDatasFromServer End!!!");

        NetworkManager.EnableConnectingUI(NetworkManager.ConnectingState.CharaCreate, false);
    }

    // 端末落ち救済用に作りスロット情報を取得する
    IEnumerator Coroutine_LoadRescueCharaCreateData(UnityEngine.Events.UnityAction callback)
    {
        // サーバーから端末落ち救済用に作りスロット情報を取得する
        yield return StartCoroutine(Coroutine_LoadFriendDatasFromServer());
        // Friend slots are queued first and flagged as friend-sourced.
        RescueManager.AddRescueCharaDataStandbyQueue(friend_datas_, is_from_friend: true);

        // まだ端末落ち救済用スキルが埋まりきってなければ…
        if (!RescueManager.IsFullRescueCharaDataStandbyQueue())
        {
            // 他ユーザーの作りスロット情報を取得する
            yield return StartCoroutine(Coroutine_LoadOtherDatasFromServer());
            // Other users are queried only when friends did not fill the queue.
            RescueManager.AddRescueCharaDataStandbyQueue(other_datas_, is_from_friend: false);
        }

        // 残りはプリセットから持ってくる
        RescueManager.ToCompleteRescueCharaDataStandbyQueue(preset_datas_);

        if (callback != null)
        {
            // The callback runs after the presets are added, whether or not the server loads
            // succeeded.
            callback();
        }
    }
}

}
