/*
 * Drives a loading screen that brings the local asset-pack folder up to date with the server and
 * then moves on to the next scene. Start calls Connect, which runs DownloadSetup; that reads the
 * encrypted cached version list and, when online, hands it to DownloadCore, which fetches the new
 * list, downloads changed packs into a tmp folder, swaps them in and saves the new list. Progress
 * is kept in proc_progless and shown on the slider, while current_www_ is shared with Update,
 * which watches it for stalls and errors and raises the timeout or network window. Once
 * download_comp_ is set, Update starts EndScene, which loads every listed pack and picks the next
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Parse;
using LitJson;
using UnityEngine.Events;

namespace app{
    [RequireComponent(typeof(Scene))]
    public class AssetDownloadScene : MonoBehaviour {
        /// <summary>
        /// Name of the temporary file for the freshly downloaded version list: the SHA-256 of a
        /// fixed name with spaces removed, plus ".tmp", computed once for the class.
        /// </summary>
        readonly static string VERSION_TMP_SHA256 = Cryptography.CalcSha256("version_cache.tmp").Replace(" ", string.Empty).Trim() + ".tmp";
        public bool VersionFileDownloaded_ { get { return version_file_downloaded_; } }

        [SerializeField]
        Slider percent_slider_;
        [SerializeField]
        Text percent_text_;

        /// <summary>
        /// Current overall progress from 0 to 1; DownloadCore and DownloadCache both read it as the
        /// base for the next step, so it must be updated through SetProgress.
        /// </summary>
        float proc_progless = 0.0f;
        /// <summary>
        /// Set at the start of EndScene so that Update, which checks download_comp_ every frame,
        /// starts EndScene only once.
        /// </summary>
        bool change_next_scene_ = false;
        // 終了フラグ
        bool download_comp_ = false;
        bool resource_load_comp_ = false;        
        bool version_file_downloaded_ = false;

        /// <summary>
        /// The transfer in flight, or null when none; Update polls it for stalls and errors, so it
        /// is cleared once downloading ends.
        /// </summary>
        WWW current_www_;


        void Awake() {
            download_comp_ = false;
            resource_load_comp_ = false;

            proc_progless = 0.0f;
            UpdateSlideBar(proc_progless);

            // Index 3 holds the percent sign, and indexes 0 to 2 are rewritten with digits or
            // spaces by UpdateSlideBar.
            sb_[3] = '%';
        }

        void Start() {
            Connect();
        }

        /// <summary>
        /// 全てのキャッシュを削除します.
        /// </summary>
        public void CleanCache() {
            // This deletes the packs' folder with everything in it, and Unity's own cache is
            // cleared either way.
            string assetbundle_cache_dir = Network.GetAssetBundlePlatformLocalPath();
            if (Directory.Exists(assetbundle_cache_dir))
                Directory.Delete(assetbundle_cache_dir, true);
            Caching.CleanCache();
        }

        public string GetLocalVersionCachePath() {
            return Network.GetAssetBundlePlatformLocalPath() + "/" + AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version);
        }

        /// <summary>
        /// 最新のバージョンファイルをダウンロードします.
        /// </summary>
        /// <returns>The coroutine.</returns>
        public IEnumerator DownloadSetup() {
            // Waits until Unity's cache is usable before any file or download work begins.
            while (!Caching.ready || !Caching.enabled) {
                yield return null;
            }

            // Stays true only when a cached version list exists; offline, that list lets the scene
            // go on with the packs already on disk, and without it the network window is shown
            // instead.
            bool no_download_permit = true;
            // cache
            AssetBundleVersion local_version = null;
            string local_version_cache_path = GetLocalVersionCachePath();
            if (File.Exists(local_version_cache_path)) {
                string tmp = Cryptography.Load(local_version_cache_path, Util.GetStrRand());
                local_version = LitJson.JsonMapper.ToObject<AssetBundleVersion>(tmp);
            } else
                no_download_permit = false;

            // When offline, download_comp_ is set directly, so Update moves to EndScene without
            // any transfer.
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                if (!no_download_permit) {
                    download_comp_ = false;
                    network_error_window_.SetActive(true);
                } else {
                    download_comp_ = true;
                }
            } else {
                StartCoroutine(DownloadCore(local_version));
            }
        }

        IEnumerator DownloadCore(AssetBundleVersion local_cache_version) {
            float start_time = Time.time;

            string work_dir = Network.GetAssetBundlePlatformLocalPath();
            if (!Directory.Exists(work_dir))
                Directory.CreateDirectory(work_dir);

            string url = string.Empty;
            yield return StartCoroutine(
                Network.GetAssetBundleURL(AssetBundleDef.TagToSha256(AssetBundleDef.Tags.version),
                (string r) => { url = r; }));

            current_www_ = new WWW(url);            
            // Waits for the transfer to pass 90 percent, then yields the WWW itself to finish it;
            // on error the coroutine stops with download_comp_ still false, and Update shows the
            // network window from the same error.
            while(current_www_.progress <= 0.9f) {
                yield return null;
            }
            yield return current_www_;
            if (current_www_.error != null) {
                Util.LogWarning("サーバーアクセスエラー：" + current_www_.error + "\nurl:" + current_www_.url);                
                yield break;
            }

            // The new list is saved beside the packs under a temporary name and becomes the cached
            // list only after every pack is in place.
            string tmp_filepath = work_dir + "/" + VERSION_TMP_SHA256;
            BinaryWriter bw = new BinaryWriter(File.Open(tmp_filepath, FileMode.Create));
            bw.Write(current_www_.bytes);
            bw.Flush();
            bw.Close();

            string tmp_data = Cryptography.Load(tmp_filepath, Util.GetStrRand());
            AssetBundleVersion new_version = LitJson.JsonMapper.ToObject<AssetBundleVersion>(tmp_data);

            // With no cached list, this is a first download, and the coroutine pauses until
            // CloseWifiWindow hides the window.
            if (local_cache_version == null) {
                wifi_connection_window_.SetActive(true);
                while (wifi_connection_window_.activeSelf) yield return null;   // 画面に触れられたら進む
            }
            
            // The first 90 percent of the bar is split evenly between packs; with 3 packs each
            // adds 0.3, leaving 0.9 to 1.0 for the swap and cleanup.
            float add_prog_rate = 0.9f / new_version.params_.Length;
            string tmp_root =  work_dir + "/tmp";
            if (!Directory.Exists(tmp_root))
                Directory.CreateDirectory(tmp_root);

            for (int i = 0; i < new_version.params_.Length; ++i) {
                var info = new_version.params_[i];

                // add_prog is the share of this pack; split packs divide it again per part.
                float base_prog = proc_progless;
                float target_prog = proc_progless + add_prog_rate;
                float add_prog = target_prog - base_prog;

                string base_path = work_dir + "/" + AssetBundleDef.TagToSha256(info.name_tag);
                Util.Log(base_path);
                bool can_download = true;
                // A pack is skipped only when its file exists and the cached list has the same tag
                // with the same version, or with an app_version lower than the new entry's.
                if (local_cache_version != null && File.Exists(base_path)) {
                    for (int j = 0; j < local_cache_version.params_.Length; ++j) {
                        if (info.name_tag != local_cache_version.params_[j].name_tag)
                            continue;

                        if (info.version == local_cache_version.params_[j].version) {
                            can_download = false;
                            break;
                        } else if (info.app_version > local_cache_version.params_[j].app_version) {
                            can_download = false;
                            break;
                        }
                    }
                }

                if (!can_download) {
                    Util.Log("skip download:" + info.name_tag.ToString());
                    SetProgress(target_prog);
                    continue;
                }

                // Multi-part packs: with 3 parts and a 0.3 share, each part adds 0.1; parts land
                // in tmp_root and are then merged under the pack's hashed name, where the swap
                // loop looks for it.
                if (info.split_files != null && info.split_files.Length > 1) {
                    add_prog /= info.split_files.Length;

                    for (int j = 0; j < info.split_files.Length; ++j) {
                        Util.Log("split_down:" + info.split_files[j]);
                        yield return StartCoroutine(DownloadCache(
                            info.split_files[j], tmp_root, add_prog));
                        // A missing part ends the whole run; parts already in tmp_root stay there,
                        // and DownloadCache skips them on the next attempt.
                        if (!File.Exists(tmp_root + "/" + info.split_files[j]))
                            yield break;
                    }

                    Util.MargeFile(tmp_root, info.split_files, AssetBundleDef.TagToSha256(info.name_tag));
                } else {
                    // A single-file pack goes to tmp_root as well, so its old file in work_dir does not
                    // count as done and the swap loop below replaces it.
                    yield return StartCoroutine(DownloadCache(AssetBundleDef.TagToSha256(info.name_tag), tmp_root, add_prog));
                    if (!File.Exists(tmp_root + "/" + AssetBundleDef.TagToSha256(info.name_tag)))
                        yield break;
                }
                
                Util.Log("download comp:" + info.name_tag.ToString() + ", " + info.version);
                SetProgress(target_prog);
                yield return null;
            }

            // カチ合わないようにファイルを置き換える処理を分ける
            for (int i = 0; i < new_version.params_.Length; ++i) {
                // No pack in work_dir is replaced until every pack has downloaded, so an early
                // stop leaves the old set intact.
                string base_path = work_dir + "/" + AssetBundleDef.TagToSha256(new_version.params_[i].name_tag);
                string tmp_path = tmp_root + "/" + AssetBundleDef.TagToSha256(new_version.params_[i].name_tag);
                // Without a new copy the existing file is kept; if neither exists, the run stops
                // and download_comp_ is never set.
                if (!File.Exists(tmp_path)) {
                    if (!File.Exists(base_path)) {
                        Util.LogError("必要なファイルが存在しません：" + base_path);
                        yield break;
                    }
                    continue;
                }
                if (File.Exists(base_path))
                        File.Delete(base_path);
                File.Move(tmp_path, base_path);
            }

            SetProgress(0.9f);

            // Replacing the cached version list last means an interrupted run is compared again
            // against the old list next time.
            string move_path = GetLocalVersionCachePath();
            if (File.Exists(move_path))
                File.Delete(move_path);
            File.Move(tmp_filepath, move_path);
            File.Delete(tmp_filepath);
            if (Directory.Exists(tmp_root)) {
                Directory.Delete(tmp_root, true);
            }

            SetProgress(1.0f);
            yield return null;
            // Clearing the transfer stops Update's timeout and error checks before download_comp_
            // hands over to EndScene.
            current_www_ = null;
            download_comp_ = true;
            yield return null;
        }

        /// <summary>
        /// リソースをキャッシュします.
        /// </summary>
        /// <param name="filename">Filename.</param>
        IEnumerator DownloadCache(string filename, string cache_root, float add_prog) {
            // A file already in cache_root from an earlier attempt counts as done and only
            // advances the bar by its share.
            float base_prog = proc_progless;
            string tmp_path = cache_root + "/" + filename;
            if (File.Exists(tmp_path)) {
                Util.Log("skip_download:" + filename);
                SetProgress(base_prog + add_prog);
                yield break;
            }

            string url = string.Empty;
            yield return StartCoroutine(
                Network.GetAssetBundleURL(filename, (string r) => { url = r; }));

            Util.Log("start_down:" + url);
            current_www_ = new WWW(url);
            // The bar moves with the transfer; with base 0.3, share 0.3 and transfer progress 0.5,
            // it shows 0.45.
            while (current_www_.progress <= 0.9f) {
                SetProgress(base_prog + (add_prog * current_www_.progress));
                yield return null;
            }
            yield return current_www_;
            if (current_www_.error != null) {
                Util.LogWarning("ファイルをダウンロードできませんでした：" + filename + ", " + current_www_.error + "\n" + current_www_.url);
                yield break;
            }

            // Writes the received bytes to cache_root; on error nothing is written, which callers
            // detect by the missing file.
            if (File.Exists(tmp_path)) {
                File.Delete(tmp_path);
            }

            BinaryWriter bw = new BinaryWriter(File.Open(tmp_path, FileMode.Create));
            bw.Write(current_www_.bytes);
            bw.Flush();
            bw.Close();

            yield return null;
        }        

        /// <summary>
        /// Skips when already loaded; EndScene clears the flag first, so a missing version cache
        /// leaves it false and EndScene reports the failure.
        /// </summary>
        IEnumerator LoadResources() {
            if (resource_load_comp_)
                yield break;

            Util.Log("start load resource.");

            string local_version_cache_path = GetLocalVersionCachePath();
            if (!File.Exists(local_version_cache_path)) {
                yield break;
            }
            Util.Log("load cache:" + local_version_cache_path);
            string tmp = Cryptography.Load(local_version_cache_path, Util.GetStrRand());
            var local_version = LitJson.JsonMapper.ToObject<AssetBundleVersion>(tmp);
            // All pack loads start at once, then each is awaited in turn, so the flag is set only
            // after every one has finished.
            var cor = new Coroutine[local_version.params_.Length];
            for (int i = 0; i < local_version.params_.Length; ++i) {
                cor[i] = StartCoroutine(LoadAssetAsync(local_version.params_[i]));
            }
            for (int i = 0; i < local_version.params_.Length; ++i) {
                yield return cor[i];
            }

            resource_load_comp_ = true;
        }

        /// <summary>
        /// キャッシュをストレージから読み込みます
        /// </summary>
        /// <returns>The asset async.</returns>
        /// <param name="info">Info.</param>
        IEnumerator LoadAssetAsync(AssetBundleInfo info) {
            // Reads the pack named by its hashed tag from the local folder, then runs two
            // decryption passes, each with its own key and IV.
            string local_file = Network.GetAssetBundlePlatformLocalPath() + "/" + AssetBundleDef.TagToSha256(info.name_tag);
            Util.Log("loading:" + info.name_tag.ToString() + ", " + local_file);
            Debug.Log("path: " + local_file);
            byte[] file;
            BinaryReader br = new BinaryReader(File.Open(local_file, FileMode.Open));
            file = br.ReadBytes((int)(br.BaseStream.Length));
            br.Close();
            file = Cryptography.Decrypt(file,
                Cryptography.GenerageKey("KEY_SEED_PLACEHOLDER"),
                Cryptography.GenerageIV(PlayerID.puck_002.ToString()));
            file = Cryptography.Decrypt(file,
                Cryptography.GenerageKey(AssetBundleDef.Tags.DLC001.ToString()),
                Cryptography.GenerageIV(PlayerID.puck_001.ToString()));
            // Logs the first two decrypted bytes beside the byte values of 'U' and 'n' for
            // comparison.
            Debug.Log("" + (byte)'U' + ':' + file[0] + " " + (byte)'n' + ':' + file[1]);
            yield return null;
        }

        /// <summary>
        /// timeout_ runs only while a transfer shows no progress; when it reaches zero, the timeout
        /// window opens.
        /// </summary>
        Timer timeout_ = new Timer(600.0f, 1.0f);
        Timer prog_timer = new Timer(300.0f, 1.0f);

        [SerializeField]
        GameObject timeout_window_;
        [SerializeField]
        GameObject network_error_window_;
        [SerializeField]
        GameObject wifi_connection_window_;


        /// <summary>
        /// Each frame checks for completion, then watches the active transfer for a stall or an
        /// error.
        /// </summary>
        void Update() {
            if (download_comp_ && !change_next_scene_) {
                StartCoroutine(EndScene());
            }

            // Checks run only while no window is open, so time spent on a dialog does not count
            // toward the timeout.
            if (current_www_ != null
                && !timeout_window_.activeSelf
                && !network_error_window_.activeSelf
                && !wifi_connection_window_.activeSelf)
            {                
                // The timer advances only while progress is unchanged and below 1.0, and any
                // change restarts it.
                if (old_progress == current_www_.progress && current_www_.progress != 1.0f) timeout_.Update(Util.update_frame);
                else timeout_.Restart();

                if (timeout_.is_zero && !timeout_window_.activeSelf) {
                    timeout_window_.SetActive(true);
                }

                // An error on the transfer opens the network window once; the coroutines stop on
                // the same error.
                if (current_www_.error != null && !network_error_window_.activeSelf) {
                    Util.LogWarning("ネットワーク接続エラー：" + current_www_.url + ", "
                        + "prog:" + current_www_.progress + ", " + current_www_.error);
                    network_error_window_.SetActive(true);
                }

                old_progress = current_www_.progress;
            }
        }

        public IEnumerator EndScene()
        {
            change_next_scene_ = true;

            // Forces LoadResources to run again rather than take its early exit.
            resource_load_comp_ = false;
            Application.targetFrameRate = (int)Util.fps;
            Coroutine cr = StartCoroutine(LoadResources());

            yield return cr;
            if (!resource_load_comp_) {
                Util.LogError("正常にリソースを読み込めませんでした");
                yield break;
            }

            GameManager.DownloadAfterInitialize();
            // The stored story flag chooses the next scene: Title when set, Story otherwise.
            bool story_completed = SaveDataManager.instance_.GetStoryFlag();
            if (story_completed) {
                GameManager.ChangeScene(SceneTags.Title);
            } else {
                GameManager.ChangeScene(SceneTags.Story);
            }
        }

        /// <summary>
        /// スライドバーのパーセンテージとテキストを変更します.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void SetProgress(float prog) {
            // Keeps the stored progress and the displayed bar in step.
            proc_progless = prog;
            UpdateSlideBar(prog);
        }

        float old_progress = 0.0f;
        StringBuilder sb_ = new StringBuilder("100%");

        public void UpdateSlideBar(float progress) {
            percent_slider_.value = progress;
            sb_[0] = ' ';
            sb_[1] = ' ';
            sb_[2] = ' ';
            // top_digits is 1 from 0.1 up, 2 below 0.1 and 0 at 1.0 or more; 0.45 gives 45 with
            // top_digits 1, and the value is truncated, so 0.999 shows 99.
            int top_digits = 0;
            if (progress >= 0.1f) top_digits = 1;
            else top_digits = 2;
            if (progress >= 1.0f) top_digits = 0;
            Util.NumToStringBuilder((int)(progress * 100.0f), sb_, top_digits);
            percent_text_.text = sb_.ToString();
        }

        public void Connect() {
            current_www_ = null;    // the failed transfer's error would show the window again
            // Hiding both windows lets Update's checks run again for the new attempt.
            network_error_window_.SetActive(false);
            timeout_window_.SetActive(false);
            StartCoroutine(DownloadSetup());
        }

        public void Exit() {
            Application.Quit();
        }


        /// <summary>
        /// Hiding this window releases the first-download wait in DownloadCore.
        /// </summary>
        public void CloseWifiWindow() {
            wifi_connection_window_.SetActive(false);
        }
    }
}
