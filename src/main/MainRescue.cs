/*
 * Plays the rescue demo scene. Initialize builds the player and rescued characters as hidden
 * models under rotate_, picks a demo at random from a JSON list and loads its animator controller
 * onto this object. Animator state callbacks then play sounds, open the photo scene and end the
 * rescue. Colon-separated text commands toggle objects, fire motion triggers, swap models, move
 * the camera and play or stop sounds, and named lists from UserCommandData expand into several of
 * them. Reward callbacks from rescue_demo_ui_ pick, show and grant a parts or coin reward, passing
 * reward_parts_ between the steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace app.main { 
 public class MainRescue : MonoBehaviour {
  private const uint REWARD_PRICE_LABEL = 2713733946U;
  /// <summary>
  /// Short-name hashes of the demo controller's states, compared with
  /// AnimatorStateInfo.shortNameHash in OnStateEnter and OnStateExit.
  /// </summary>
  static readonly int STATE_HASH_ANIM_COM = Animator.StringToHash("anim com");
  static readonly int STATE_HASH_ANIM_FIGHT = Animator.StringToHash("anim fight");
  static readonly int STATE_HASH_ANIM_DEMO = Animator.StringToHash("anim demo");
  static readonly int STATE_HASH_DEMO_END = Animator.StringToHash("demo end");
  static readonly int STATE_HASH_DEMO_TRUE_END = Animator.StringToHash("demo true end");
  // Animation[ToResultState]アニメーションの状態ID
  static readonly int STATE_HASH_TO_RESULT = Animator.StringToHash("to result");		

  /// <summary>
  /// True when no MainGameScene instance exists.
  /// </summary>
  static bool IsEditScene {get{
    return (null == MainGameScene.instance);
  }}
  
  /// <summary>
  /// Camera moved in local space by SetCamera commands.
  /// </summary>
  [SerializeField] private Camera camera_ = null;
  /// <summary>
  /// Parent of the spawned characters, and the second place GetChild searches after this object's
  /// own children.
  /// </summary>
  [SerializeField] private Transform rotate_ = null;  
  [SerializeField] private RescueDemoUI rescue_demo_ui_ = null;  
  /// <summary>
  /// Tinted with the field's start plate color in Initialize when assigned.
  /// </summary>
  [SerializeField] private Material background_material_;
  [SerializeField] private MainRescueUserCommands UserCommandData;
  [SerializeField] private bool edit_mode_ = false;  
  [SerializeField] private PlayerID debug_player_id_ = PlayerID.puck_001;  
  [SerializeField] private int debug_player_create_chara_index_ = -1;  
  [SerializeField] private int debug_rescue_create_chara_index_ = -1;  

  public bool StateMoved { get; set; }

  /// <summary>
  /// Part chosen in OnRewardStart, where null means the coin reward. It stays set until OnReward
  /// grants it, so the dialog setup and the grant use the same part.
  /// </summary>
  private CharaCreatePartsSharedInfo reward_parts_;
//audioassetlabels.csv
  static readonly Dictionary<string, SEDef.Tag> SE_LABELS = new Dictionary<string, SEDef.Tag>()
  {
    { "SE_RSC_DRUMROLL1_LP",SEDef.Tag.SE_RSC_DRUMROLL1_LP},
    { "SE_RSC_POKASUKA1_LP",SEDef.Tag.SE_RSC_POKASUKA1_LP},
    { "SE_RSC_JINGLE",SEDef.Tag.SE_RSC_JINGLE},
    { "SE_RSC_PICTUREGETMIX",SEDef.Tag.SE_RSC_PICTUREGETMIX},
    { "SE_OIWAI1",SEDef.Tag.SE_OIWAI1},            
  };
  
  Dictionary<string, Animator> CachedAnimators = new Dictionary<string, Animator>();
  Dictionary<string, Transform> CachedTransforms = new Dictionary<string, Transform>();
  /// <summary>
  /// Characters built in Initialize, keyed by the same names given to their GameObjects.
  /// </summary>
  Dictionary<string, GameObject> CachedCreateObjects = new Dictionary<string, GameObject>();
  /// <summary>
  /// Handles of played effects keyed by upper-case label, so CmdStopSE can stop what CmdPlaySE
  /// started; playing a label again replaces its handle.
  /// </summary>
  Dictionary<string, SoundManager.SEInfo> PlayedSeInfos = new Dictionary<string, SoundManager.SEInfo>(); 
  /// <summary>
  /// Maps each name to its list of command lines; ApplyUserCommands fills it and CmdUserCommand
  /// reads it.
  /// </summary>
  Dictionary<string, List<string>> UserCommands = new Dictionary<string, List<string>>();

 /// <summary>
 /// First field of a command line, matched case-sensitively by StateCommand.
 /// </summary>
 const string CMD_SET_ACTIVE = "SetActive";
 const string CMD_CHANGE_MOTION = "ChangeMotion";
 const string CMD_USER_COMMAND = "UserCommand";
 const string CMD_SET_CAMERA = "SetCamera";
 const string CMD_PLAY_SE = "PlaySE";
 const string CMD_STOP_SE = "StopSE";
 const string CMD_REPLACE_CHARA = "ReplaceChara";

 /// <summary>
 /// For PlayerID.puck_001 this returns "char/puck/puck_001/puck_001", a Resources path to the
 /// character prefab.
 /// </summary>
 public static string GetPuckResourcePath(PlayerID player_id)
 {
  //コスチューム共用
  string name = player_id.ToString();
  string path = "char/puck/" + name + "/" + name;  

  return path;
 }

 /// <summary>
 /// Has the same shape as the prefab path but lives under Rescue, e.g.
 /// "Rescue/puck/puck_001/puck_001", and is loaded as an animator controller.
 /// </summary>
 public static string GetPuckAnimResourcePath(PlayerID player_id)
 {
  //アニメーションはデータはそれぞれ保持する
  string name = player_id.ToString();
  string path = "Rescue/puck/" + name + "/" + name;  

  return path;
 }

 /// <summary>
 /// All created characters share the puck_create folder and are told apart by body parts name,
 /// giving "Rescue/puck/puck_create/&lt;parts&gt;/&lt;parts&gt;".
 /// </summary>
 public static string GetCreateCharaAnimResourcePath(CharaCreatePartsParam param)
 {
  //アニメーションはデータはそれぞれ保持する
  string name = PlayerID.puck_create.ToString();
  string parts_name = CharaCreateUtil.GetBodyPartsName(param);
  string path = "Rescue/puck/" + name + "/" + parts_name + "/" + parts_name;  

  return path;
 }
 
 /// <summary>
 /// Wraps Object.Instantiate so that a failed copy is logged with the source name and returned as
 /// null.
 /// </summary>
 private static T Instantiate<T>(T res) where T : Object
 {
  T instance = Object.Instantiate<T>(res);
  if(instance == null)
  {
   Util.LogError(res.name+":GameObject.Instantiate faild...");
   return null;
  }

  return instance;
 }

 /// <summary>
 /// Logs every request, and returns null with an error when Resources.Load finds nothing at the
 /// path.
 /// </summary>
 private static T LoadResource<T>(string res_path) where T : Object
 {
  Util.Log("LoadResource:"+res_path);

  T res = Resources.Load<T>(res_path);
  if(res == null)
  {
   Util.LogError(res_path + ":resource is not found...");
   return null;
  }

  return res;
 }
 
 /// <summary>
 /// Builds a created character's model for the Rescue scene and logs the body parts name on
 /// failure.
 /// </summary>
 private static GameObject LoadCharaCreateModel(CharaCreatePartsParam param)
 {
  GameObject res = CharaCreateUtil.LoadCharaCreateModel
   (param,CharaCreateUtil.UseScene.Rescue);
  if(res == null)
  {
   Util.LogError(CharaCreateUtil.GetBodyPartsName(param) + ":CharaCreateUtil.LoadCharaCreateModel faild...");
   return null;
  }

  return res;
 }
 
 /// <summary>
 /// Replaces the whole UserCommands dictionary with a fresh one from the asset. It must run before
 /// any UserCommand line, including the StartupDemo command sent when the demo state starts.
 /// </summary>
 void ApplyUserCommands()
 {
  UserCommands = UserCommandData.MakeUserCommands();
  
  Util.Log("ApplyUserCommands=" + LitJson.JsonMapper.ToJson(UserCommands));
 }

 /// <summary>
 /// Looks for the name under this object, then under rotate_, and caches what it finds. Misses are
 /// not cached, so each later lookup of a missing name searches and logs again.
 /// </summary>
 public Transform GetChild(string name)
 {
  if(!CachedTransforms.ContainsKey(name))
  {
   Transform child = transform.FindChild(name);
   if(child == null && (bool)rotate_)
   {
    child = rotate_.FindChild(name);
   }

   if(child == null)
   {
    Util.LogError(name+":Child is not found...");
    return null;
   }

   CachedTransforms[name] = child;
   return child;
  }
  else
  {
   return CachedTransforms[name];
  }
 }
 
 /// <summary>
 /// Lines split on colons only, so "SetCamera:Position:0,1.5,-3" gives the command SetCamera and
 /// the arguments Position and "0,1.5,-3"; the commas of a vector stay intact. Each handler checks
 /// its own argument count.
 /// </summary>
 public void StateCommand(string command)
 {
  Util.Log("StateCommand=" + command);

  string[] commands = command.Split(':');
  if(commands.Length <= 0)
  {
   Util.LogError("Empty command...");
   return;
  }
  
  switch(commands[0])
  {
   case CMD_SET_ACTIVE:
    CmdSetActive(commands);
   break;
   case CMD_CHANGE_MOTION:
    CmdChangeMotion(commands);
   break;
   case CMD_REPLACE_CHARA:
    CmdReplaceChara(commands);
   break;
   case CMD_USER_COMMAND:
    CmdUserCommand(commands);	
   break;
   case CMD_SET_CAMERA:
    CmdSetCamera(commands);
   break;
   case CMD_PLAY_SE:
    CmdPlaySE(commands);
   break;
   case CMD_STOP_SE:
    CmdStopSE(commands);
   break;
   default:
    Util.LogError("Unknown command...");
   break;
  }
 }

 void CmdSetActive(string[] commands)
 {
  // Needs the command, a target and an argument; any extra fields are ignored.
  if(commands.Length < 3)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var target_name = commands[1];
  var argument = commands[2];

  Transform target = GetChild(target_name);
  if(target == null)
  {
   return;
  }
  
  bool active = false;
  
  // bool.TryParse ignores case, so "True" works. Any text it cannot parse leaves active false,
  // which hides the target.
  bool.TryParse(argument, out active);
  
  Util.Log(command + ":" + target_name + ".SetActive(" + active + ")");

  target.gameObject.SetActive(active);
 }
 
 void CmdChangeMotion(string[] commands)
 { 
  if(commands.Length < 3)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var target_name = commands[1];
  var argument = commands[2];

  Transform target = GetChild(target_name);
  if(target == null)
  {
   return;
  }

  // A target without an Animator is skipped silently; the argument is used as the trigger name.
  Animator animator = target.GetComponent<Animator>();
  if(animator == null)
  {
   return;
  }
  
  Util.Log(command + ":" + target_name + ".SetTrigger(" + argument + ")");

  animator.SetTrigger(argument);
 }
 
 void CmdReplaceChara(string[] commands)
 { 
  if(commands.Length < 3)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var target_name = commands[1];
  var replace_name = commands[2];

  // Swaps the first child of two objects, such as two characters' models, so the models trade
  // parents.
  Transform target = GetChild(target_name);
  Transform replace = GetChild(replace_name);
  
  // Both models are read before either one moves, so the second lookup still gets the replace
  // object's own model.
  Transform model = target.GetChild(0);
  Transform replace_model = replace.GetChild(0); 

  // Passing false keeps each model's local position, rotation and scale relative to its new
  // parent.
  model.SetParent(replace, false);
  replace_model.SetParent(target, false);
 }
 
 /// <summary>
 /// Runs each line of the named list through StateCommand in order. A line may itself be a
 /// UserCommand and is expanded the same way.
 /// </summary>
 void CmdUserCommand(string[] commands)
 { 
  if(commands.Length < 2)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var argument = commands[1];
  
  Util.Log(command + ":" + argument);

  if(!UserCommands.ContainsKey(argument))
  {
   Util.LogError(argument + ":UserCommand not found...");
   return;
  }

  UserCommands[argument].ForEach(user_command =>
  {
   StateCommand(user_command);
  });
 }
 
 void CmdSetCamera(string[] commands)
 {
  if(commands.Length < 3)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var transform_target = commands[1];
  var vector_text = commands[2];

  // The vector is parsed before the target is checked, so a bad vector is still applied as zero to
  // a valid target.
  Vector3 vec = _CmdGetVector(vector_text);

  // Target names match ignoring case, so "position" also works.
  if(string.Equals(transform_target,"Position",System.StringComparison.OrdinalIgnoreCase) == true)
  {
   Util.Log(camera_.name + ".Position=" + vec.ToString());   
   camera_.transform.localPosition = vec;
  }
  else if(string.Equals(transform_target,"Rotation",System.StringComparison.OrdinalIgnoreCase) == true)
  {
   Util.Log(camera_.name + ".Rotation=" + vec.ToString());   
   // The vector's Euler angles, in degrees, overwrite the camera's local rotation.
   Quaternion rotation = camera_.transform.localRotation;
   rotation.eulerAngles = vec;
   camera_.transform.localRotation = rotation;
  }
  else if(string.Equals(transform_target,"Scale",System.StringComparison.OrdinalIgnoreCase) == true)
  {
   Util.Log(camera_.name + ".Scale=" + vec.ToString());   
   camera_.transform.localScale = vec;
  }
  else
  {
   Util.LogError(transform_target + ":Unknown Transform target...");
  } 
 }
 
 /// <summary>
 /// Reads only the label field, never the first field, which lets OnStateEnter pass arrays such as
 /// "CMD_PLAY_SE,SE_RSC_JINGLE" split on commas.
 /// </summary>
 void CmdPlaySE(string[] commands)
 {
  if(SoundManager.instance_ == null)
  {
   Util.LogWarning("SoundManager was not initialized...");
   return;
  }
  
  if(commands.Length < 2)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var se_label = commands[1];
  
  // Labels are upper-cased before lookup, so "se_oiwai1" matches SE_OIWAI1; unknown labels are
  // logged and not played.
  string upper_se_label = se_label.ToUpper();
  if(SE_LABELS.ContainsKey(upper_se_label))
  {
   bool loop = (upper_se_label.Substring(upper_se_label.Length - 3).IndexOf("_LP") >= 0);
   // The returned handle is stored under the upper-case label for CmdStopSE.
   PlayedSeInfos[upper_se_label] = SoundManager.PlaySE(SE_LABELS[upper_se_label],false);
   Util.Log("PlaySE:"+SE_LABELS[upper_se_label].ToString()+" Loop="+loop);    
  }
  else
  {
   Util.LogError(se_label + ":Unknown SE Label...");    
  }  
 }
 
 void CmdStopSE(string[] commands)
 {
  if(SoundManager.instance_ == null)
  {
   Util.LogWarning("SoundManager was not initialized...");
   return;
  }

  if(commands.Length < 2)
  {
   Util.LogError("Argument error...");
   return;
  }

  var command = commands[0];
  var se_label = commands[1];
  
  // Only labels played earlier through CmdPlaySE can be stopped, and the handle stays in
  // PlayedSeInfos after stopping.
  string upper_se_label = se_label.ToUpper();
  if(PlayedSeInfos.ContainsKey(upper_se_label))
  {
   SoundManager.StopSE(PlayedSeInfos[upper_se_label]);
   Util.Log("StopSE:"+se_label);    
  }
  else
  {
   Util.LogError(se_label + ":Not Played SE Label...");    
  }
 }

 /// <summary>
 /// Reads the first three comma fields as x, y and z with invariant culture, so "0, 1.5 ,-3" gives
 /// (0, 1.5, -3) in any locale. Fields after the third are ignored, and a field that fails to parse
 /// stays 0. With fewer than three fields it logs an error and returns (0,0,0).
 /// </summary>
 Vector3 _CmdGetVector(string argument)
 {
  string[] vecs = argument.Trim().Split(',');
  var vec = new Vector3(0.0f,0.0f,0.0f);
  
  if(vecs.Length > 2)
  {
   float.TryParse(vecs[0],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out vec.x);
   float.TryParse(vecs[1],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out vec.y);
   float.TryParse(vecs[2],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out vec.z);
  }
  else
  {
   Util.LogError(argument + ":Not vector...");
  }
  
  return vec;
 } 
 
 //BGMフェードイン後に自然に、BGMが変わりオイワイ始まるように調整
 IEnumerator FadeInBGM()
 {
  //5.25秒後にフェードイン開始する
  yield return Util.WaitForSecondsIgnoreTimeScale(5.25f);
  // Runs after an unscaled wait, so a slowed or paused time scale does not delay the fade.
  SoundManager.FadeBGM(20, 0.2f);
 }
 
 /// <summary>
 /// Dispatches on the entered state's hash. The com and fight states start looping sounds that
 /// OnStateExit stops. The demo state runs the StartupDemo commands, plays the jingle, schedules
 /// SE_OIWAI1 0.2 seconds later and starts the BGM fade. Demo end opens the photo scene, and to
 /// result ends the rescue.
 /// </summary>
 public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
 {
  if(stateInfo.shortNameHash == STATE_HASH_ANIM_COM)
  {
   CmdPlaySE("CMD_PLAY_SE,SE_RSC_DRUMROLL1_LP".Split(','));
  }
  else if(stateInfo.shortNameHash == STATE_HASH_ANIM_FIGHT)
  {
   CmdPlaySE("CMD_PLAY_SE,SE_RSC_POKASUKA1_LP".Split(','));
  }
  else if(stateInfo.shortNameHash == STATE_HASH_ANIM_DEMO)
  {
   StateCommand("UserCommand:StartupDemo");
   CmdPlaySE("CMD_PLAY_SE,SE_RSC_JINGLE".Split(','));
   DelayPlaySE("SE_OIWAI1", 0.2f);
   StartCoroutine(FadeInBGM());
  }else if (stateInfo.shortNameHash == STATE_HASH_DEMO_END) {
   StartPhotography();
  }
  else if(stateInfo.shortNameHash == STATE_HASH_DEMO_TRUE_END) {
  }
  else if (stateInfo.shortNameHash == STATE_HASH_TO_RESULT) {
   EndRescue();
  }
 }
 
 /// <summary>
 /// Stops the loops that OnStateEnter started for the same two states, using the labels kept in
 /// PlayedSeInfos.
 /// </summary>
 public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
 {
  if(stateInfo.shortNameHash == STATE_HASH_ANIM_COM)
  {
   CmdStopSE("CMD_STOP_SE,SE_RSC_DRUMROLL1_LP".Split(','));
  }
  else if(stateInfo.shortNameHash == STATE_HASH_ANIM_FIGHT)
  {
   CmdStopSE("CMD_STOP_SE,SE_RSC_POKASUKA1_LP".Split(','));
  }
 }
 
 public void OnStateMoveTrigger(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
 {
 }
 
 /// <summary>
 /// The delay runs as a coroutine on this component, so the sound does not play if this object is
 /// deactivated or destroyed first.
 /// </summary>
 void DelayPlaySE(string se_label,float sec)
 {  
  StartCoroutine(Coroutine_DelayPlaySE(se_label,sec));
 }
 
 IEnumerator Coroutine_DelayPlaySE(string se_label,float sec)
 {  
  yield return Util.WaitForSecondsIgnoreTimeScale(sec);

  string command = "CMD_PLAY_SE," + se_label;
  
  CmdPlaySE(command.Split(','));
 }

 /// <summary>
 /// The steps run in order. Both characters are built and hidden, and the demo controller is
 /// assigned. Then every child here and under rotate_ is hidden so demo commands can show them.
 /// User commands load before the demo can call them, and the UI events are hooked up last.
 /// </summary>
 public void Initialize()
 {
  PlayerID player_id = PlayerID.puck_001;
  int create_index = -1;

  //Scene毎にプレイヤーの入手ができるので、ここで受け取る
  player_id = MainGameScene.UsePlayer;
  // The create index is used only when the player is puck_create.
  create_index = MainGameScene.UseCharaCreateIndex;

  GameObject player_model = SetupPlayerChara(player_id,create_index,"PlayerChara");
  player_model.gameObject.SetActive(false);
  CachedCreateObjects["PlayerChara"] = player_model;
  
  CharaCreatePartsParam rescue_chara_create_params = null;
  rescue_chara_create_params = RescueManager.RescueCharaData.Param;

  GameObject rescue_model = SetupCharaCreateChara(rescue_chara_create_params,"RescueChara");
  rescue_model.gameObject.SetActive(false);
  CachedCreateObjects["RescueChara"] = rescue_model;
  
  if(background_material_)
  {
   background_material_.color = MainGameScene.FieldMng.FieldParam.StartPlateColor;
  }
  
  SetupDemo();

  for(int i = 0 ;i < transform.childCount;i++)
  {
   transform.GetChild(i).gameObject.SetActive(false);
  }
  
  // rotate_ itself stays active, while its children, including both characters, start hidden.
  rotate_.gameObject.SetActive (true);
  
  for (int i = 0; i < rotate_.childCount; i++) {
    rotate_.GetChild(i).gameObject.SetActive (false);
  }

  ApplyUserCommands ();

  // OnFinish removes these five handlers again.
  if (rescue_demo_ui_ != null) {
    rescue_demo_ui_.CameraController = rotate_.GetComponent<RescueCameraController> ();
    rescue_demo_ui_.save_photo_event_ += OnSavePhoto;
    rescue_demo_ui_.reward_start_event_ += this.OnRewardStart;
    rescue_demo_ui_.reward_setup_event_ += this.OnRewardSetup;
    rescue_demo_ui_.reward_event_ += this.OnReward;
    rescue_demo_ui_.finish_event_ += this.OnFinish;
  }

  // Turning the object off and on makes its components run OnDisable and OnEnable after the new
  // controller and hidden children are in place.
  gameObject.SetActive (false);
  gameObject.SetActive (true);
 }

 void OnSavePhoto()
 {
  StartCoroutine(AIRPlugins.CaptureScreen());
 }

 /// <summary>
 /// Looks up an available part for the rescued character. Whether one is found decides between the
 /// parts reward state and the coin reward state.
 /// </summary>
 void OnRewardStart()
 {
  reward_parts_ = null;
  Transform rescue_chara = GetChild("RescueChara");
  reward_parts_ = SaveDataManager.PlayData.FindOpenParts_Random(rescue_chara.gameObject, true);
  if(reward_parts_ != null) {
   rescue_demo_ui_.GetComponent<RescueStateMachineBase>().ChangeStateRewardPartsOverWrite();
  } else {
   rescue_demo_ui_.GetComponent<RescueStateMachineBase>().ChangeStateRewardCoinOverWrite();
  }
 }

 /// <summary>
 /// Fills the confirmation dialog for the reward chosen in OnRewardStart: either a parts message
 /// with the part's icon, or the coin message formatted with the price entry's value.
 /// </summary>
 void OnRewardSetup(ConfrimationUI confrim_ui)
 {
  if (reward_parts_ != null) {
   confrim_ui.message_text_.SetLabel ("MSG_UI_RESCUE_REWARD_PARTS");
   confrim_ui.image_.sprite = LoadPartsSprite(reward_parts_);
  } else {
    PriceManager.PriceInfo tmpPriceInfo = PriceManager.GetPriceInfo(REWARD_PRICE_LABEL);
    string msg = string.Format(TextManager.GetText("MSG_UI_RESCUE_REWARD_COIN"), tmpPriceInfo.Value);
    confrim_ui.message_text_.SetMessage(msg);
  }
 }
 
 /// <summary>
 /// Gets the part's icon from the cached texture when one exists. Otherwise it captures the part at
 /// 64 pixels, writes it to the cache and uses that. Returns null when there is no cache path or no
 /// texture.
 /// </summary>
 Sprite LoadPartsSprite(CharaCreatePartsSharedInfo reward_parts)
 {
  Sprite icon = null;
  string cache_path = CharaCreateUtil.GetPartsIconCachePath(reward_parts.region,reward_parts.parts_index,-1);
  if(string.IsNullOrEmpty(cache_path))
  {
   return null;
  }

  Texture2D texture = CharaCreateUtil.LoadCacheTexture2D(cache_path);
  if(texture == null)
  {
   Util.Log("LoadPartsSprite/" + cache_path + ":Cache Not Found...");
   texture = CharaCreateUtil.CaptureCreateParts(reward_parts.region,reward_parts.parts_index,64,CharaCreateUtil.CameraClearType.CircleBackGround,-1,-1);
   if(texture)
   {
    CharaCreateUtil.CacheTexture2D(cache_path,texture);
    Util.Log("LoadPartsSprite/" + cache_path + ":Cache Created!!!");
   }
   else
   {
    Util.Log("LoadPartsSprite/" + cache_path + ":Cache Not Created...");
   }
  }
  else
  {
   Util.Log("LoadPartsSprite/" + cache_path + ":Cache Exist!!!");
  }

  if(texture)
  {
   // The rect covers 64 by 64 pixels from the texture's origin, and the pivot sits at the
   // bottom-left corner.
   icon = Sprite.Create(texture,new Rect(0.0f,0.0f,64.0f,64.0f),new Vector2(0.0f,0.0f));
   Util.Log("LoadPartsSprite:Try Create!!!");
  }

  if(icon != null)
  {
   Util.Log("LoadPartsSprite:Created!!!");
  }
  else
  {
   Util.Log("LoadPartsSprite:Not Created...");
  }
  
  return icon;
 }

 /// <summary>
 /// Grants the reward. A part is marked open, added to the new parts list and cleared; otherwise
 /// the coin amount from the same price entry shown in OnRewardSetup is added. Either way the UI
 /// moves on to the finish state.
 /// </summary>
 void OnReward(ConfrimationUI confrim_ui)
 {
  if (reward_parts_ != null) {
   SaveDataManager.PlayData.SetPartsFlag(PlayDataParam.PartsSaveFlags.Open,reward_parts_);
   CharaCreateParams.AddNewOpenParts(reward_parts_);
   reward_parts_ = null;
  } else {
    PriceManager.PriceInfo tmpPriceInfo = PriceManager.GetPriceInfo(REWARD_PRICE_LABEL);
    SaveDataManager.instance_.AddCoin(tmpPriceInfo.Value);
  }
  rescue_demo_ui_.GetComponent<RescueStateMachineBase>().ChangeStateFinishOverWrite();
 }

 /// <summary>
 /// Removes the subscriptions made in Initialize, resets the UI and fires "Exit Trigger" on this
 /// object's Animator.
 /// </summary>
 void OnFinish()
 {
  if (rescue_demo_ui_ != null) {
   rescue_demo_ui_.save_photo_event_ -= OnSavePhoto;
   rescue_demo_ui_.reward_start_event_ -= this.OnRewardStart;
   rescue_demo_ui_.reward_setup_event_ -= this.OnRewardSetup;
   rescue_demo_ui_.reward_event_ -= this.OnReward;
   rescue_demo_ui_.finish_event_ -= this.OnFinish;
   rescue_demo_ui_.Reset ();
  }

  var animator = GetComponent<Animator>();
  animator.SetTrigger("Exit Trigger");
 }

 /// <summary>
 /// Returns false, after logging why, if the list, one of its keys or the chosen controller is
 /// missing. On success this object's Animator runs the chosen demo.
 /// </summary>
 private bool SetupDemo()
 {
  //デモデータを型で取得
  string demolist_path = "Params/rescue/RescueDemoList";
  TextAsset demolist_ta = LoadResource<TextAsset>(demolist_path);
  if(demolist_ta == null)
  {
   return false;
  }
  
  Util.Log("demolist_json=" + demolist_ta.text);

  //パーセントは100で仕様
  var demolist_data = LitJson.JsonMapper.ToObject<LitJson.JsonData>(demolist_ta.text);  
  if(!demolist_data.HasKey("categories"))
  {
   Util.LogError("demolist have not categories...");
   return false;
  }
  
  var categories_data = demolist_data["categories"];
  int category_no = -1;
  // The integer Random.Range gives 0 to 99, and the percents are summed until the total exceeds
  // it. With 50, 30 and 20, a roll of 65 passes 50, stops at 80 and picks category 1. If the total
  // never exceeds the roll, category_no stays -1.
  int percent = UnityEngine.Random.Range(0, 100);
  int category_percent = 0;
  for(int i = 0;i < categories_data.Count;i++)
  {
   if(!categories_data[i].HasKey("percent"))
   {
    Util.LogError("categories[" + i + "] have not percent...");
    return false;
   }
   
   int now_percent = (int)categories_data[i]["percent"];
   Util.Log("categories[" + i + "]=" + now_percent + "%");
   
   category_percent += now_percent;
   if(category_percent > percent)
   {
    category_no = i;
    break;
   } 
  }

  if(!demolist_data.HasKey("demolists"))
  {
   Util.LogError("demolist have not demolists...");
   return false;
  }
  
  var demolists_data = demolist_data["demolists"];
  string demo = string.Empty;
  //比較用にカテゴリー未定義
  if(category_no < 0)
  {
   // With no category chosen, any demo in the list can be picked.
   List<string> demolist_keys = new List<string>(demolists_data.Keys);
   
   int rnd = UnityEngine.Random.Range(0, demolists_data.Count);
   demo = demolist_keys[rnd];
   
   Util.Log("Demo[RandomAll]=" + demo);
  }
  else
  {
   List<string> category_demolists = new List<string>();
   
   // Collects the demos whose category equals the chosen index. Every entry must have a category
   // field, or the whole setup fails.
   foreach(string demolist in demolists_data.Keys)
   {
    if(!demolists_data[demolist].HasKey("category"))
    {
     Util.LogError("demolists["+demolist+"] have not category...");
     return false;
    }
    
    int now_category = (int)demolists_data[demolist]["category"];
    if(now_category == category_no)
    {
     category_demolists.Add(demolist);
     
     Util.Log("[*]demolists["+demolist+"][category]=" + now_category);
    }
    else
    {
     Util.Log("[ ]demolists["+demolist+"][category]=" + now_category);
    }
   }

   int rnd = UnityEngine.Random.Range(0, category_demolists.Count);
   demo = category_demolists[rnd];
  
   Util.Log("Demo[Category="+category_no+"]=" + demo);
  }
  
  //Resourceから再生用のコントローラーを取得してアサイン
  string animator_controller_path = "Rescue/demo/" + demo + "/" + demo;
  // For a demo named D, the controller is loaded from "Rescue/demo/D/D".
  RuntimeAnimatorController animator_controller = LoadResource<RuntimeAnimatorController>(animator_controller_path);
  if(animator_controller == null)
  {
   return false;
  }
  
  var animator = GetComponent<Animator>();
  animator.runtimeAnimatorController = animator_controller;
  animator.enabled = true;
  
  return true;
 }

 /// <summary>
 /// Uses the created-character model only for puck_create with saved data at create_index. In every
 /// other case, including missing data, it uses the preset model for player_id.
 /// </summary>
 private GameObject SetupPlayerChara(PlayerID player_id,int create_index,string name)
 {
  if(player_id == PlayerID.puck_create)
  {
   CharaCreateDataParam create_data = CharaCreateDataManager.GetMyData(create_index);
   if(create_data != null)
   {
    return SetupCharaCreateChara(create_data.Param,name);    
   }
  }

  return SetupPuckChara(player_id,name);
 }  
 
 /// <summary>
 /// Instantiates the preset prefab under rotate_ and removes its physics and gameplay components so
 /// it serves only as a display model. It then gives the model its rescue animator controller.
 /// </summary>
 private GameObject SetupPuckChara(PlayerID player_id,string name)
 {
  GameObject prefab = LoadResource<GameObject>(GetPuckResourcePath(player_id));
  if(prefab == null)
  {
   return null;
  }  
    
  GameObject player_chara = Instantiate<GameObject>(prefab);
  if(player_chara == null)
  {
   return null;
  }  

  player_chara.name = name;
  player_chara.transform.SetParent(rotate_, false);

  if(player_chara.GetComponent<Rigidbody>() != null)
  {
   // Destroy removes components at the end of the frame, not at once.
   Destroy(player_chara.GetComponent<Rigidbody>());
  }

  if(player_chara.GetComponent<PlayerPuck>() != null)
  {
   Destroy(player_chara.GetComponent<PlayerPuck>());
  }

  if(player_chara.GetComponent<SphereCollider>() != null)
  {
   Destroy(player_chara.GetComponent<SphereCollider>());
  }

  if(player_chara.GetComponent<BoardEntity>() != null)
  {
   Destroy(player_chara.GetComponent<BoardEntity>());
  }
  
  // VSモードスクリプトの削除
  if(player_chara.GetComponent<MainEntityAnimation>() != null)
  {
   Destroy(player_chara.GetComponent<MainEntityAnimation>());
  }

  if(player_chara.GetComponent<MainEntitySpeedLimit>() != null)
  {
   Destroy(player_chara.GetComponent<MainEntitySpeedLimit>());
  }

  if(player_chara.GetComponent<efc_effectSpawner_cs>() != null)
  {
   Destroy(player_chara.GetComponent<efc_effectSpawner_cs>());
  }

  if(player_chara.GetComponent<MainEntity>() != null)
  {
   Destroy(player_chara.GetComponent<MainEntity>());
  }
  
  if(!SetupAnimator(player_chara,GetPuckAnimResourcePath(player_id)))
  {
   return null;
  }
  
  return player_chara;
 }
 
 private GameObject SetupCharaCreateChara(CharaCreatePartsParam param,string name)
 {
  GameObject player_chara = LoadCharaCreateModel(param);
  if(player_chara == null)
  {
   return null;
  }
  
  player_chara.name = name;
  player_chara.transform.SetParent(rotate_, false);
  
  if(!SetupAnimator(player_chara,GetCreateCharaAnimResourcePath(param)))
  {
   return null;
  }

  return player_chara;
 }
 
 /// <summary>
 /// Needs an Animator on the character's root object. Returns false when either the controller or
 /// the Animator is missing.
 /// </summary>
 static private bool SetupAnimator(GameObject chara,string anim_res_path)
 {
  //Resourceからモーションフォルダを取得
  RuntimeAnimatorController player_animator_controller = LoadResource<RuntimeAnimatorController>(anim_res_path);
  if(player_animator_controller == null)
  {
   return false;
  }
  
  Animator player_animator = chara.gameObject.GetComponent<Animator>();
  if(player_animator == null)
  {
   Util.LogError(chara.name + ":animator is not found...");   
   return false;
  }
  
  player_animator.runtimeAnimatorController = player_animator_controller;
     
  return true;
 }


 /// <summary>
 /// Switches the UI state machine to Rescue with OverWrite, then resets the rescue UI and starts
 /// its photo scene.
 /// </summary>
 public void StartPhotography()
 {
  MainGameScene.UIStateMachine_.ChangeState(EnumMainGameStateMachine.Rescue, UIStateMachine.RequestType.OverWrite);
  
  if (rescue_demo_ui_ != null) {
  	rescue_demo_ui_.Reset();
  	rescue_demo_ui_.StartPhotoScene();
  }
 }
 
 
 /// <summary>
 /// Hands the end of the rescue to the main effect.
 /// </summary>
 public void EndRescue() {
  MainGameScene.MainEffect.EndRescue();
 }
 

 void Update()
 {
 }
	}
}//end of namespace app.main
