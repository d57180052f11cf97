/*
 * Builds, captures and caches character-creation models. LoadCharaCreateModel picks a base prefab
 * by UseScene, attaches the body part from LoadParts, then every other part described by a
 * CharaCreatePartsParam, adding shade, trail and an animator controller as the scene requires. The
 * Capture methods move a model or part under a temporary ModelCapturePreset, render it with a
 * preset camera into a square RenderTexture and copy the pixels into a Texture2D. CacheTexture2D
 * and LoadCacheTexture2D write and read those textures as PNG bytes through Cryptography, at paths
 * built by the Get...CachePath helpers under the temporary cache folder.
 */
using System;
using System.IO;
using Parse;

namespace app
{
    /// <summary>
    /// Asset holding prefab and sprite references for the character-creation UI; the fields are
    /// assigned in the asset, not by code here.
    /// </summary>
    public class CharaCreateUIPrefabs : UnityEngine.ScriptableObject
    {
        public UnityEngine.GameObject PartsSelectIconBase;
        public UnityEngine.GameObject PartsSelectIconClose;
        public UnityEngine.GameObject PartsSelectCursor;
        public UnityEngine.GameObject CharaViewerColorIcon;
        public UnityEngine.Sprite[] PartsRegionSprites;
        public UnityEngine.Sprite ColorViewerOpened;
        public UnityEngine.Sprite ColorViewerClosed;
        public UnityEngine.Sprite ModelMotionPlay;
        public UnityEngine.Sprite ModelMotionStop;
        public UnityEngine.GameObject BuyEventLight;
        public UnityEngine.GameObject NewIcon;
    }

    public static class CharaCreateUtil
    {
        /// <summary>
        /// The two paths below are subfolders of this one, so clearing or moving this folder
        /// affects every icon cache.
        /// </summary>
        public static readonly string ICON_CACHE_PATH = UnityEngine.Application.temporaryCachePath + "/9dc10a5f995c121d";
        public static readonly string CHARA_ICON_CACHE_PATH = ICON_CACHE_PATH + "/def6855c6a1b5db8";
        public static readonly string DOWNLOAD_CHARA_ICON_CACHE_PATH = ICON_CACHE_PATH + "/d50dcda38f9609c4";

        // ゲーム内ステージとリンクする
        public const int OPEN_STAGE_IDX = 3;

        // キャラエディット解禁が可能か
        public static bool CanOpenCharaCreate
        {
            get
            {
                // True once the saved stage index reaches OPEN_STAGE_IDX, e.g. stage 3 or later
                // unlocks, stage 2 does not.
                return OPEN_STAGE_IDX <= SaveDataManager.CurrentStageIdx;
            }
        }

        /// <summary>
        /// One path segment per CharaCreatePartsRegion, indexed by the enum's integer value, so its
        /// order must follow the enum. The third entry is also passed to Cryptography by
        /// CacheTexture2D and LoadCacheTexture2D.
        /// </summary>
        private static readonly string[] REGION_TO_HASH = new string[]
        {
            "eca8f8b0feeb4df8",
            "02fafa7681d9549d",
            "8b1a50e33c057c13",
            "0ab1bfe23d36967a",
            "94820a143ebcd3ab",
            "2c5e7d34afb4c978",
            "134b803e86175278",
            "b79c947c2996bd72",
            "81a5bb29c700ce31",
            "5e93ca43e3497cc5",
            "b92acc3a106f331e",
            "0be28d66a028b5c4",
            "8bc2a1051bb497c1",
            "0bd6aa20b6c4e3ff",
        };

        /// <summary>
        /// Builds a flat file name from the region segment, a four-digit index and an optional
        /// subparam suffix; e.g. index 7 with subparam 2 gives the region segment followed by
        /// "0007_2", and the default -1 omits the suffix.
        /// </summary>
        public static string GetPartsIconCachePath(CharaCreatePartsRegion region, int index, int subparam = -1)
        {
            string subpath = string.Empty;
            if (subparam != -1)
            {
                subpath = "_" + subparam.ToString();
            }
            return ICON_CACHE_PATH + "/" + REGION_TO_HASH[(int)region] + (index).ToString("D4") + subpath;
        }

        public static string GetCharaIconCachePath(int id)
        {
            // The integer id is zero-padded to 16 digits, e.g. 42 becomes "0000000000000042", so
            // it matches names produced by the string overload.
            return GetCharaIconCachePath(id.ToString("D16"));
        }

        public static string GetCharaIconCachePath(string id)
        {
            return CHARA_ICON_CACHE_PATH + "/" + id;
        }

        public static string GetDownloadCharaIconCachePath(int id)
        {
            return GetDownloadCharaIconCachePath(id.ToString("D16"));
        }

        public static string GetDownloadCharaIconCachePath(string id)
        {
            return DOWNLOAD_CHARA_ICON_CACHE_PATH + "/" + id;
        }

        public static void DeleteCharaCreateDownloadCache(int id)
        {
            DeleteCharaCreateDownloadCache(id.ToString("D16"));
        }

        public static void DeleteCharaCreateDownloadCache(string id)
        {
            // A missing file is not an error; the call simply returns.
            var path = GetDownloadCharaIconCachePath(id);
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            System.IO.File.Delete(path);
        }

        public static void ClearCharaCreateDownloadCache()
        {
            if (!System.IO.Directory.Exists(DOWNLOAD_CHARA_ICON_CACHE_PATH))
            {
                return;
            }

            // GetFiles lists only files directly in the folder, so subfolders and their contents
            // are left in place.
            var files = System.IO.Directory.GetFiles(DOWNLOAD_CHARA_ICON_CACHE_PATH);
            for (int i = 0; i < files.Length; i++)
            {
                System.IO.File.Delete(files[i]);
            }
        }

        /// <summary>
        /// Selects the base prefab, whether shade and trail are added, and which animator
        /// controller LoadCharaCreateModel uses.
        /// </summary>
        public enum UseScene
        {
            MainGame,               // メインゲーム
            CharaCreate,            // キャラクリ
            Rescue,                 // プレゼント選択
            RescueInGame            // ゲーム内のプレゼント
        }

        /// <summary>
        /// Returns the bare base prefab when param is null or the body index is -1. Otherwise it
        /// attaches and configures the body, then the other parts. For a NEKO body it writes
        /// clothes index 0 into the passed param, which later steps read.
        /// </summary>
        public static UnityEngine.GameObject LoadCharaCreateModel(CharaCreatePartsParam param, UseScene scene)
        {
            string path = string.Empty;

            // 本体の読み込み
            if (scene == UseScene.MainGame || scene == UseScene.RescueInGame)
            {
                path = "char/puck/puck_create/puck_create";
            }
            else if (scene == UseScene.CharaCreate || scene == UseScene.Rescue)
            {
                path = "char/create/common/body_base";
            }

            UnityEngine.GameObject res = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
            if (!res)
            {
                Util.LogError("データが正常に読み込めません：" + path);
            }

            var ret_model = UnityEngine.GameObject.Instantiate(res) as UnityEngine.GameObject;
            if (!ret_model)
            {
                Util.LogError("データが正常に読み込めません：" + path);
            }

            // パラメーターがなければそのまま返す
            if ((param == null) || (-1 == param.parts[0].parts_index))
            {
                return ret_model;
            }

            // 本体のパーツを読み込み、アタッチ
            var body = LoadParts(CharaCreatePartsRegion.Body, param.parts[0].parts_index);
            // Passing false keeps the body's local transform relative to the new parent instead of
            // preserving its world pose.
            body.transform.SetParent(ret_model.transform, false);

            var create_parts_body = body.GetComponent<CharaCreatePartsBody>();
            if(!create_parts_body)
            {
                Util.LogError("CharaCreatePartsコンポーネントが設定されていません：" + path);
            }

            string subpath = "body_" + param.parts[0].parts_index.ToString("D4");

            // Renamed so the child is found by a fixed name rather than the instantiated clone
            // name.
            body.gameObject.name = "body";

            // ヘッドの処理
            create_parts_body.ChangeHeadParts(param.head_type);

            // 影と残像の読み込み
            UnityEngine.TrailRenderer trailObj = null;

            // Shade and trail are added only for MainGame and Rescue; in the other scenes trailObj
            // stays null and the trail colour step below is skipped.
            if (scene == UseScene.MainGame || scene == UseScene.Rescue)
            {
                // 影
                path = "char/create/body/" + subpath + "/shade";

                UnityEngine.GameObject shade_res = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
                var shade_obj = UnityEngine.GameObject.Instantiate(shade_res) as UnityEngine.GameObject;
                shade_obj.transform.SetParent(ret_model.transform, false);
                shade_obj.name = shade_res.name;

                // 残像
                path = "char/puck/puck_create/Trail";

                UnityEngine.GameObject trail_res = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
                var trail_obj = UnityEngine.GameObject.Instantiate(trail_res) as UnityEngine.GameObject;
                // The trail hangs from the body's OriginNode so it follows that node rather than
                // the root.
                trail_obj.transform.SetParent(create_parts_body.OriginNode.transform, false);
                trailObj = trail_obj.GetComponent<UnityEngine.TrailRenderer>();
                trail_obj.name = trail_res.name;
            }
            
            // アニメーターの読み込み
            var animator = ret_model.GetComponent<UnityEngine.Animator>();
            if (animator)
            {
                string anim_path = null;

                // Each scene maps to its own controller path; RescueInGame reuses the MainGame
                // controller.
                if (scene == UseScene.MainGame)
                {
                    anim_path = "char/create/body/" + subpath + "/" + subpath + "_maingame";
                }
                else if (scene == UseScene.CharaCreate)
                {
                    anim_path = "char/create/body/" + subpath + "/" + subpath + "_characreate";
                }
                else if (scene == UseScene.Rescue)
                {
                    anim_path = "Rescue/puck/puck_create/" + subpath + "/" + subpath;
                }
                else if (scene == UseScene.RescueInGame)
                {
                    // ゲーム内のプレゼントは共通のアニメーションを使用する
                    anim_path = "char/create/body/" + subpath + "/" + subpath + "_maingame";
                }

                if (null != anim_path)
                {
                    var controller = UnityEngine.Resources.Load<UnityEngine.RuntimeAnimatorController>(anim_path);
                    if (controller)
                    {
                        animator.runtimeAnimatorController = controller;
                        create_parts_body.parent_animator_ = animator;

                        // In the editor scene, every clip named "anim_sp01" gets an empty event
                        // array, so its animation events no longer fire while the character is
                        // being made.
                        if (scene == UseScene.CharaCreate)
                        {
                            // キャラメイク中はモーションのEventを省く
                            for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; ++i)
                            {
                                UnityEngine.AnimationClip clip = animator.runtimeAnimatorController.animationClips[i];
                                if (Util.StringEqual("anim_sp01", clip.name))
                                {
                                    // クリップを上書き
                                    UnityEngine.AnimationEvent[] events = new UnityEngine.AnimationEvent[0];
                                    clip.events = events;
                                }
                            }
                        }
                    }
                }

                // Rebind re-initialises the animator against the current hierarchy after the
                // controller and the attached body have changed.
                animator.Rebind();
            }

            /* 本体親の色を決定する必要がある元となるパーツ */
            if (create_parts_body.BodyType == CharaCreateParts.Body.NEKO)
            {
                // ネコの場合は服CPは居ない
                param.parts[(int)CharaCreatePartsTabs.Clothes].parts_index = 0;
            }

            // 各パーツの読み込み
            for (int i = 0; i < param.parts.Length; ++i )
            {
                // 肌だけ特別
                if (0 == i)
                {
                    // Tab 0 is the body itself, so its settings are applied through SiblingParts
                    // rather than attached as a separate part.
                    create_parts_body.SiblingParts.UpdatePartsParam(param.GetPartsParam((CharaCreatePartsTabs)i), create_parts_body);
                }
                else
                {
                    CharaCreatePartsParam.PartsParam parts_param = param.GetPartsParam((CharaCreatePartsTabs)i);
                    CharaCreatePartsRegion region = CharaCreatePartsParam.GetTabsToRegion((CharaCreatePartsTabs)i);
                    var advance_param = CharaCreateParams.GetPartsAdvanceParam(region);
                    // A tab is applied when it is empty (-1), or when its entry in the region's
                    // advance table lists this body type; otherwise the part is skipped for this
                    // body.
                    if (-1 == param.parts[i].parts_index || advance_param.param[param.parts[i].parts_index].ExistExclusiveBody(create_parts_body.BodyType))
                    {
                        create_parts_body.ChangeParts(parts_param, (CharaCreatePartsTabs)i);
                    }
                }
            }

            //ボディ親のトレイル用のパーツの色を設定する
            if (trailObj != null)
            {
                // Trail colour comes from the first colour of the body's chosen colour variation;
                // for NEKO it comes from the clothes part when one is found.
                var col = create_parts_body.SiblingParts.Property.color_variation_[param.parts[0].color_index].colors[0];

                if (create_parts_body.BodyType == CharaCreateParts.Body.NEKO)
                {
                    //服のカラータイプから取得
                    var cloth = create_parts_body.FindParts(CharaCreatePartsTabs.Clothes);
                    if (cloth)
                    {
                        col = cloth.Property.color_variation_[param.parts[(int)CharaCreatePartsTabs.Clothes].color_index].colors[0];
                    }
                }

                //アルファだけ戻す
                col.a = 1.0f;
                trailObj.material.SetColor("_TintColor", col);
            }
            /* 本体親の色を決定する必要がある元となるパーツ */

            return ret_model;
        }

        /// <summary>
        /// Returns null for index -1. Otherwise the path is
        /// "char/create/&lt;Region&gt;/&lt;Region&gt;_NNNN", with Body nested one folder deeper,
        /// e.g. Body 7 gives "char/create/Body/Body_0007/Body_0007".
        /// </summary>
        public static CharaCreateParts LoadParts(CharaCreatePartsRegion region, int parts_index)
        {
            if (-1 == parts_index)
            {
                return null;
            }
            string partsName = region.ToString() + "_" + parts_index.ToString("D4");

            string path = "char/create/" + region.ToString() + "/";
            if (region == CharaCreatePartsRegion.Body)
            {
                path += partsName + "/" + partsName;
            }
            else
            {
                path += partsName;
            }

            UnityEngine.GameObject res = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
            if (!res)
            {
                Util.LogError("パーツが正常に読み込めません：" + path);
            }

            var ret_parts = UnityEngine.GameObject.Instantiate(res) as UnityEngine.GameObject;
            if (!ret_parts)
            {
                Util.LogError("パーツが正常に読み込めません：" + path);
            }

            var ret_create_parts = ret_parts.GetComponent<CharaCreateParts>();
            if (!ret_create_parts)
            {
                Util.LogError("CharaCreatePartsコンポーネントが設定されていません：" + path);
            }

            return ret_create_parts;
        }

        public static string GetPartsName(CharaCreatePartsRegion region, int parts_index)
        {
            if (-1 == parts_index)
            {
                return string.Empty;
            }
            string partsName = region.ToString() + "_" + parts_index.ToString("D4");

            // Lower-cased name, e.g. Hair with index 12 gives "hair_0012"; index -1 gives an empty
            // string.
            return partsName.ToLower();
        }

        public static string GetPartsName(CharaCreatePartsParam param, CharaCreatePartsRegion region)
        {
            // Indexes param.parts by the region's integer value.
            return GetPartsName(region, param.parts[(int)region].parts_index);
        }

        public static string GetBodyPartsName(CharaCreatePartsParam param)
        {
            return GetPartsName(param, CharaCreatePartsRegion.Body);
        }

        public enum CameraClearType
        {
            SolidColorClearBlue,     //青
            SolidColorAlpha,         //背景透明
            CircleBackGround,        //背景円形
        }

        public static int CAPTURE_FRAME = 0;

        /// <summary>
        /// Loads a part, optionally sets the head type for bodies via sub_param, applies colour
        /// (index 0 when color_index_ is -1), captures it, and then destroys the loaded instance.
        /// </summary>
        public static UnityEngine.Texture2D CaptureCreateParts(CharaCreatePartsRegion region, int parts_index, int capture_size = 64, CameraClearType cam_clear = CameraClearType.SolidColorAlpha, int color_index_ = -1, int sub_param = -1)
        {
            // パーツ取得
            var parts = LoadParts(region, parts_index);

            if ((CharaCreatePartsRegion.Body == region) && (-1 != sub_param))
            { 
                //体の場合のみ
                var body = parts.GetComponent<CharaCreatePartsBody>();
                body.ChangeHeadParts(sub_param);
            }

            // 色設定
            if(-1==color_index_)
            {
                parts.ChangeColor(0);
            }
            else
            {
                parts.ChangeColor(color_index_);
            }

            // キャプチャ
            var ret_texture = CaptureCreateParts(parts, capture_size, cam_clear);

            // 読み込んだパーツの解放
            if (null != parts && null != parts.gameObject)
            {
                UnityEngine.GameObject.Destroy(parts.gameObject);
            }

            return ret_texture;
        }

        // パーツのテクスチャを撮る
        public static UnityEngine.Texture2D CaptureCreateParts(CharaCreateParts parts, int capture_size = 64, CameraClearType cam_clear = CameraClearType.SolidColorAlpha)
        {
            // 読み込んだパーツがなければ処理を止める
            if (parts == null)
            {
                return null;
            }

            // キャプチャ対象のパーツとモデルの姿勢情報によって、姿勢を補正する
            var region = parts.SharedInfo.region;
            // Hair regions are captured on an instantiated dummy head so they appear in place;
            // Hair_Parts uses its own dummy head prefab.
            if (region == CharaCreatePartsRegion.Hair || region == CharaCreatePartsRegion.Hair_Front || region == CharaCreatePartsRegion.Hair_Parts)
            {
                // 頭パーツのアタッチデータの作成
                UnityEngine.GameObject dummy_head;
                if(region == CharaCreatePartsRegion.Hair_Parts)
                {
                    dummy_head = UnityEngine.GameObject.Instantiate(CharaCreateParams.DummyHeadHairPartsRes) as UnityEngine.GameObject;
                }
                else
                {
                    dummy_head = UnityEngine.GameObject.Instantiate(CharaCreateParams.DummyHeadRes) as UnityEngine.GameObject;
                }
                parts.transform.SetParent(dummy_head.transform, false);

                // パーツの位置を補正する
                var pos = parts.Property.body_offsets_[0];
                // The first body offset is lowered by 0.36 on y before placing the part, e.g. an
                // offset y of 1.5 becomes 1.14.
                pos.y -= 0.36f;
                parts.transform.localPosition = pos;

                // 頭パーツのアタッチデータをキャプチャする
                var ret_tex = CaptureModel(dummy_head, parts.Property.capture_camera_type_, capture_size, cam_clear);

                // 仮作成した頭にアタッチしたパーツの削除
                UnityEngine.GameObject.Destroy(dummy_head);

                return ret_tex;
            }

            return CaptureModel(parts.gameObject, parts.Property.capture_camera_type_, capture_size, cam_clear);
       }

        // キャラのテクスチャを撮る
        public static UnityEngine.Texture2D CaptureCreateChara(CharaCreatePartsParam param, int capture_size = 64, CameraClearType cam_clear = CameraClearType.SolidColorAlpha)
        {
            // キャラの読み込みが失敗していたら何もしない
            var character = CharaCreateUtil.LoadCharaCreateModel(param, UseScene.CharaCreate);
            if (character == null)
            {
                return null;
            }

            // 露出度調整用のシンボルを作成する
            var all_parts = character.GetComponentsInChildren<CharaCreateParts>();
            for (int i = 0; i < all_parts.Length; ++i)
            {
                // Each part's symmetry data is initialised before the capture so the rendered
                // image reflects it.
                all_parts[i].InitializeSymmetry();
            }

            // キャプチャ
            var ret_texture = CaptureCreateChara(character.GetComponentInChildren<CharaCreatePartsBody>(), capture_size, cam_clear);

            // 作成したキャラの解放
            UnityEngine.GameObject.Destroy(character);

            return ret_texture;
        }

        // キャラのテクスチャを撮る
        public static UnityEngine.Texture2D CaptureCreateChara(CharaCreatePartsBody body, int capture_size = 64, CameraClearType cam_clear = CameraClearType.SolidColorAlpha)
        {
            if (body == null)
            {
                return null;
            }

            // キャプチャ
            return CaptureModel(body.gameObject, body.SiblingParts.Property.capture_camera_type_, capture_size, cam_clear);
        }

        // モデルのテクスチャを撮る
        public static UnityEngine.Texture2D CaptureModel(UnityEngine.GameObject target_model, CharaCreatePartsProperty.CaptureCameraTransformType type, int capture_size = 64, CameraClearType cam_clear = CameraClearType.SolidColorAlpha)
        {
            // Max is not a real placement; the log line only flags it, and indexing the transform
            // table with it is not guarded here.
            if (type == CharaCreatePartsProperty.CaptureCameraTransformType.Max)
            {
                Util.LogError("キャプチャするパーツのカメラ座標が不明です");
            }

            string path = "Enviroment/ModelCapturePreset";

            // 本体の読み込み
            UnityEngine.GameObject res = UnityEngine.Resources.Load<UnityEngine.GameObject>(path);
            var capture_preset_object = UnityEngine.GameObject.Instantiate(res) as UnityEngine.GameObject;
            var capture_preset = capture_preset_object.GetComponent<ModelCaptureProoperty>();

            // 子に移す前に元の親を記憶しておく
            var original_model_parent = target_model.transform.parent;
            // The model is parented under the preset with local coordinates kept, then zeroed so
            // every capture uses the same pose relative to the camera.
            target_model.transform.SetParent(capture_preset.model_parent_, false);

            // 座標を原点に合わせる
            target_model.transform.localPosition = UnityEngine.Vector3.zero;
            target_model.transform.localEulerAngles = UnityEngine.Vector3.zero;

            // 前回のレンダリングデータの記憶
            var last_rendar = UnityEngine.RenderTexture.active;

            // The render texture is released at the end of this method, after it is removed as
            // the camera's target.
            var render_texture = new UnityEngine.RenderTexture(capture_size, capture_size, 1);
            render_texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
            render_texture.filterMode = UnityEngine.FilterMode.Bilinear;

            // パーツ撮影用カメラの姿勢を設定
            capture_preset.capture_camera_.transform.localPosition = CharaCreatePartsProperty.CaptureCameraTransforms()[(int)type][0];
            capture_preset.capture_camera_.transform.localEulerAngles = CharaCreatePartsProperty.CaptureCameraTransforms()[(int)type][1];
            capture_preset.capture_camera_.targetTexture = render_texture;

            // Both transparent modes clear to white at alpha 0; ClearBlue is opaque light blue;
            // only CircleBackGround shows the billboard background and calls Apply on it.
            switch (cam_clear)
            {
                case CameraClearType.SolidColorAlpha:
                    capture_preset.capture_camera_.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
                    capture_preset.capture_camera_.backgroundColor = new UnityEngine.Color(1, 1, 1, 0);
                    capture_preset.bill_board_background_.gameObject.SetActive(false);
                    break;
                case CameraClearType.SolidColorClearBlue:
                    capture_preset.capture_camera_.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
                    capture_preset.capture_camera_.backgroundColor = new UnityEngine.Color(0.4f, 0.752f, 1, 1);
                    capture_preset.bill_board_background_.gameObject.SetActive(false);
                    break;
                case CameraClearType.CircleBackGround:
                    capture_preset.capture_camera_.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
                    capture_preset.capture_camera_.backgroundColor = new UnityEngine.Color(1, 1, 1, 0);
                    capture_preset.bill_board_background_.gameObject.SetActive(true);
                    capture_preset.bill_board_background_.Apply();
                    break;
            }

            // Render draws one frame on demand into render_texture; it must run before the texture
            // is made active and read.
            capture_preset.capture_camera_.Render();

            UnityEngine.RenderTexture.active = render_texture;

            // テクスチャをキャプチャ
            var tex2 = new UnityEngine.Texture2D(capture_size, capture_size, UnityEngine.TextureFormat.ARGB32, false);
            // ReadPixels copies from RenderTexture.active, which is why render_texture was made
            // active just before; Apply uploads the copied pixels.
            tex2.ReadPixels(new UnityEngine.Rect(0, 0, capture_size, capture_size), 0, 0);
            tex2.Apply();

            // モデルを元の親に戻す
            target_model.transform.SetParent(original_model_parent, false);

            // レンダリング先を元に戻す
            UnityEngine.RenderTexture.active = last_rendar;

            // レンダーテクスチャの解放
            capture_preset.capture_camera_.targetTexture = null;
            render_texture.Release();
            UnityEngine.Object.Destroy(render_texture);

            // プリセットの削除
            UnityEngine.GameObject.Destroy(capture_preset_object);

            return tex2;
        }

        //　テクスチャをキャッシュ
        public static void CacheTexture2D(string path, UnityEngine.Texture2D tex2d)
        {
            // An existing file is deleted first, and the folder is created when missing, so Save
            // always writes a fresh file.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            string directory_path = System.IO.Path.GetDirectoryName(path);

            if (!System.IO.Directory.Exists(directory_path))
            {
                System.IO.Directory.CreateDirectory(directory_path);
            }

            // PNG bytes are passed to Cryptography with the third REGION_TO_HASH entry;
            // LoadCacheTexture2D uses the same argument, so both must change together.
            Cryptography.Save(path, REGION_TO_HASH[2], tex2d.EncodeToPNG());
        }

        // キャッシュされたテクスチャを読み込む
        public static UnityEngine.Texture2D LoadCacheTexture2D(string path)
        {
            // Returns null when nothing is cached, letting callers fall back to capturing a new
            // texture.
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            // A 0x0 texture is created first; LoadImage resizes it to the decoded image.
            var tex2d = new UnityEngine.Texture2D(0, 0);
            var readBytes = Cryptography.LoadBytes(path, REGION_TO_HASH[2]);
            tex2d.LoadImage(readBytes);
            return tex2d;
        }

        /// <summary>
        /// Name lookups and generation are delegated to CharaCreateParams; these wrappers add no
        /// logic of their own.
        /// </summary>
        public static string GetCharaName(uint id)
        {
            return CharaCreateParams.GetCharaName(id);
        }

        public static string GetCharaNameForIndex(uint index)
        {
            return CharaCreateParams.GetCharaNameForIndex(index);
        }

        public static uint GenerateCharaName(CharaCreateParams.NameLanguage language, int word_index, int name_index)
        {
            return CharaCreateParams.GenerateName(language, word_index, name_index);
        }
    }
}
