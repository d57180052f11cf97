/*
 * Builds the play field for a stage and answers spatial queries about it. Initialize loads the
 * field prefab for a FieldType, then CreateCollision reads the stage's Block children into a
 * 9-by-20 grid, marking each cell that holds a Gimmick with MaxHP zero. CreatePlate then places
 * collision plates along the exposed faces of those cells under the MeshCombiner, which is
 * combined afterwards. The same grid backs CheckEmptyPos and GetEmptyPos, so those queries depend
 * on CreateCollision having run. Release tears down the field, the barricade and the plates so
 * Initialize can run again, and the fever calls toggle the barricade's gimmicks.
 */
using UnityEngine;
using app.main;
using app.util;

namespace app
{
  // フィールドマネージャー
  public class FieldManager : MonoBehaviour
  {
    /// <summary>ステージ情報が入っている変数の場所</summary>
    public const int STAGE_DATA_VAR = 0;

    /// <summary>
    /// エリアの作りの情報
    /// </summary>
    public struct Header
    {
      public uint code;
      public uint filesize;
      public byte version;
      public byte pad1;
      public byte pad2;
      public byte pad3;
    };

    /// <summary>
    /// プレートの位置
    /// </summary>
    private enum PlatePos
    {
      /// <summary>左側</summary>
      Left,
      /// <summary>右側</summary>
      Right,
      /// <summary>上部</summary>
      Up,
      /// <summary>下部</summary>
      Down,
      /// <summary>フィールドの上（飛び越えられないやつ）</summary>
      Top,
    };

    #region メンバ
    /// <summary>プレイスペースの奥側の端</summary>
    public float touch_ground_line;

    /// <summary>プレイスペースの手前側の端</summary>
    public float touch_ground_end;

    /// <summary>
    /// Parent for the instantiated field prefab; Initialize attaches the instance here with
    /// worldPositionStays false.
    /// </summary>
    [SerializeField]
    GameObject field_root_;

    [SerializeField]
    GameObject field_plane_;

    /// <summary>プレイスペース（タッチ判定用）</summary>
    [SerializeField]
    GameObject field_touch_;

    /// <summary>ぶつかるやつを集めたやつ</summary>
    [SerializeField]
    MeshCombiner static_collisions_;

    [SerializeField]
    MalletField mallet_field_;

    /// <summary>フィールドのパーツ</summary>
    GameObject item_barricade_res_;

    /// <summary>フィールドのパーツ</summary>
    public GameObject item_barricade_ins_ { get; private set; }

    /// <summary>タッチコンベヤ</summary>
    [SerializeField]
    MainTouchConvayer touch_convayer;

    /// <summary>プレースペースの看板</summary>
    [SerializeField]
    GameObject field_blank_;

    /// <summary>当たり判定のリソース</summary>
    GameObject collision_plate_res_;

    GameObject field_res_;

    /// <summary>パーツ</summary>
    MainFieldParam field_ins_;

    /// <summary>
    /// フィールドのマップ
    /// </summary>
    MainEntity.Kind[] field_map_;
    #endregion

    #region プロパティ
    public GameObject FieldRoot
    {
      private set { field_root_ = value; }
      get { return field_root_; }
    }

    public GameObject FieldPlane
    {
      private set { field_plane_ = value; }
      get { return field_plane_; }
    }

    public GameObject FieldTouch
    {
      private set { field_touch_ = value; }
      get { return field_touch_; }
    }

    public MeshCombiner StaticCollisions
    {
      private set { static_collisions_ = value; }
      get { return static_collisions_; }
    }

    public MalletField MalletField
    {
      private set { mallet_field_ = value; }
      get { return mallet_field_; }
    }

    public MainTouchConvayer TouchConvayer
    {
      private set { touch_convayer = value; }
      get { return touch_convayer; }
    }

    public GameObject FieldBlank
    {
      private set { field_blank_ = value; }
      get { return field_blank_; }
    }

    /// <summary>フィールドの横幅</summary>
    public float field_width_ { get; private set; }
    /// <summary>最小</summary>
    public float FieldWidthMin
    {
      // A width of 9 gives the range -4.5 to 4.5, centred on x = 0; the width stays zero until
      // CreateCollision sets it.
      get { return field_width_ * -0.5f; }
    }

    /// <summary>最大</summary>
    public float FieldWidthMax
    {
      get { return field_width_ * 0.5f; }
    }

    /// <summary>フィールドの縦幅 20</summary>
    public float field_height_ { get; private set; }
    /// <summary>最小</summary>
    public float FieldHeightMin
    {
      get { return 0; }
    }

    /// <summary>最大</summary>
    public float FieldHeightMax
    {
      get { return field_height_; }
    }

    /// <summary>フィールドのパーツ</summary>
    public MainFieldParam FieldParam
    {
      get { return field_ins_; }
    }

    /// <summary>ブロック用のルート</summary>
    public Transform stage_block_root_ { get; private set; }
    #endregion


    /// <summary>
    /// プレイスペースの手前側の端のZ座標を取得する
    /// </summary>
    public float GetDestroyZoneZ()
    {
      // Gives the same value as touch_ground_end, but reads the touch plane live, so it follows
      // the plane if the plane moves after Start; localScale.z is taken as the plane's depth.
      return FieldTouch.transform.position.z - FieldTouch.transform.localScale.z * 0.5f;
    }

    public void Awake()
    {
    }
    /// <summary>
    /// Caches the far (larger z) and near edges of the touch plane. For example, a plane at z = 3
    /// with depth 6 gives 6 and 0; GetEmptyPos uses touch_ground_line as its lowest z.
    /// </summary>
    public void Start()
    {
      // フィールドが進問われないように、プレイスペースの端っこに当たりを算出する
      touch_ground_line = field_touch_.transform.position.z + field_touch_.transform.localScale.z * 0.5f;
      touch_ground_end = field_touch_.transform.position.z - field_touch_.transform.localScale.z * 0.5f;
    }

    /// <summary>
    /// フィールドをすべて切り離す
    /// 壊して、再度利用できるようにリセットする
    /// </summary>
    public void Release()
    {
      // フィールドのオブジェクトを削除
      if (field_ins_)
      {
        Destroy(field_ins_.gameObject);
      }

      if (item_barricade_ins_)
      {
        Destroy(item_barricade_ins_);
      }

      // Only the two resource references are dropped; collision_plate_res_ stays cached for the
      // next build.
      field_res_ = null;
      item_barricade_res_ = null;

      // 壁の当たり判定もすべて削除する
      for (int i = 0; i < static_collisions_.transform.childCount; ++i)
      {
        // Unity's Destroy takes effect at the end of the frame, so childCount and the child
        // indices stay stable while this loop runs.
        Transform trans = static_collisions_.transform.GetChild(i);
        Destroy(trans.gameObject);
      }
    }

    /// <summary>
    /// フィーバー開始演出
    /// </summary>
    public void StartFever()
    {
      // バリケード消す
      EnableBarricade(false);
    }
    /// <summary>
    /// フィーバー終了演出
    /// </summary>
    public void EndFever()
    {
      EnableBarricade(true);
    }

    /// <summary>
    /// Each child of the barricade instance is a group whose first child carries the Gimmick. Only
    /// that object is toggled, leaving the group active, and groups without children are skipped.
    /// Nothing happens before LoadBarricade has run.
    /// </summary>
    public void EnableBarricade(bool enable)
    {
      if (item_barricade_ins_)
      {
        // バリケード消す
        for (int i = 0; i < item_barricade_ins_.transform.childCount; ++i)
        {
          Transform group = item_barricade_ins_.transform.GetChild(i);
          if (group && 0 < group.childCount)
          {
            Gimmick gimmick = group.GetChild(0).GetComponent<Gimmick>();
            if (gimmick)
            {
              gimmick.gameObject.SetActive(enable);
            }
          }
        }
      }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="type"></param>
    public void Initialize(FieldType type)
    {
      // For a FieldType value named X this loads Field/X/X.
      string resource_path = "Field/" + type.ToString() + "/" + type.ToString();

      field_res_ = ResourceManager.Load<GameObject>(resource_path, ResourceType.Field, ResourceManager.ResExt.prefab);
      field_ins_ = Instantiate(field_res_).GetComponent<MainFieldParam>();
      field_ins_.transform.SetParent(field_root_.transform, false);

        
      // Order matters here. CreateCollision needs the stage already built under
      // MainGameScene.StageRoot, and Combine must follow it so the new plates are merged.
      CreateCollision();
      static_collisions_.Combine();

      touch_convayer.Initialize();
    }

    /// <summary>
    /// 画面の外側に出してからのバリケード用パーツ
    /// </summary>
    public void LoadBarricade()
    {
      item_barricade_res_ = ResourceManager.Load<GameObject>("Stage/Parts/Item/ItemBarricade", ResourceType.Stage, ResourceManager.ResExt.prefab);
      item_barricade_ins_ = Instantiate(item_barricade_res_);
      // Parented to this manager with its prefab-local transform. Release destroys it, while
      // RemoveBarricade only hides it.
      item_barricade_ins_.transform.SetParent(this.transform, false);
    }

    public void RemoveBarricade()
    {
      if (item_barricade_ins_)
      {
        // Hides the whole barricade root. EnableBarricade toggles only the children, so it does
        // not make the root visible again.
        item_barricade_ins_.SetActive(false);
      }
    }
    /// <summary>
    /// 限界値の算出
    /// ステージから、エリア外の当たり判定を作る
    /// </summary>
    public void CreateCollision()
    {
      // フィールドの大きさ
      field_height_ = 20f;
      field_width_ = 9f;

      // ステージのブロックのルートを探す
      Transform stage_trans = MainGameScene.StageRoot.transform.GetChild(0);
      // Blocks are read from the child named Block under the first child of the stage root, and
      // both must exist.
      stage_block_root_ = stage_trans.Find("Block");

      // 今ステージ構成しているので、調べるまで四角
      Vector2 block_pos = new Vector2();
      int block_count = stage_block_root_.childCount;
      // Row-major grid of 9 columns by 20 rows, with row 0 at the far end (high z). The literal 9
      // here, also used as the row stride below, must match field_width_, and 20 must match
      // field_height_.
      field_map_ = new MainEntity.Kind[9 * 20];

      // マップを全部ブロックがないに設定
      for (int c = 0; c < field_height_; ++c)
      {
        for (int r = 0; r < field_width_; ++r)
        {
          field_map_[c * (int)field_width_ + r] = MainEntity.Kind.None;
        }
      }

      #region ブロックを調べている
      for (int i = 0; i < block_count; ++i)
      {
        Transform block_trans = stage_block_root_.GetChild(i);
        MainEntityReference entity_ref = block_trans.GetComponent<MainEntityReference>();
        if (!entity_ref)
        {
          continue;
        }

        Gimmick gimmick = entity_ref.Entity.GetComponent<Gimmick>();
        if (!gimmick)
        {
          continue;
        }

        // Only gimmicks whose MaxHP is zero become solid Field cells; any other block stays out of
        // the map.
        if (0 != gimmick.MaxHP)
        {
          continue;
        }

        block_pos.x = block_trans.position.x;
        block_pos.y = block_trans.position.z;

        // Blocks must lie strictly inside x in (-4.5, 4.5) and z in (0, 20); a block exactly on an
        // edge is ignored.
        if (-field_width_ * 0.5f >= block_pos.x ||
            field_width_ * 0.5f <= block_pos.x)
        {
          continue;
        }

        if (field_height_ <= block_pos.y || 0 >= block_pos.y)
        {
          continue;
        }

        // 生成地点になるように補正
        int local_x = Mathf.CeilToInt(block_pos.x + field_width_ * 0.5f - 0.5f);
        // Block centres on whole units map to cells: x = -4 gives column 0, x = 4 gives column 8,
        // z = 19 gives row 0 and z = 1 gives row 18.
        int local_y = Mathf.CeilToInt(field_height_ - 1 - block_pos.y);

        // フィールドを作っている
        field_map_[local_y * (int)field_width_ + local_x] = MainEntity.Kind.Field;
      }
      #endregion

      #region フィールドを作成する
      // プレートを配置
      #region 縦か横
      // 縦
      for (int c = 0; c < field_height_; ++c)
      {
        // Scans each row for horizontal runs of Field cells and lays one lid plate over each run.
        // A run closes when its right neighbour is not Field or the row ends; Field at columns 3,
        // 4 and 5 gives one plate of length 3 with col = 5, the run's last column.
        int empty_length = 0;
        for (int r = 0; r < (int)field_width_; ++r)
        {
          int array_pos = 9 * c + r;

          if (MainEntity.Kind.Field == field_map_[array_pos])
          {
            empty_length += 1;
            // 右が何もないブロックの時は設置を打ち止める
            if (r == field_width_ - 1 || MainEntity.Kind.Field != field_map_[array_pos + 1])
            {
              CreatePlate(empty_length, c, r, PlatePos.Top);
              empty_length = 0;
            }
          }
          else if (empty_length > 0)
          {
            CreatePlate(empty_length, c, r, PlatePos.Top);
            empty_length = 0;
          }
        }

        if (empty_length > 0)
        {
          CreatePlate(empty_length, c, (int)field_width_, PlatePos.Top);
        }
      }
      #endregion

      #region 横
      // Up and Down plates cover faces of Field cells whose neighbour in the previous or next row
      // is not Field, merged into runs along the row. A run closes at the first cell that breaks
      // it, so col is one past the run's last column. Row 0 gets no Up plates and row 19 gets no
      // Down plates.
      for (int c = 0; c < field_height_; ++c)
      {
        int empty_length_up = 0;
        int empty_length_down = 0;
        for (int r = 0; r < (int)field_width_; ++r)
        {
          int array_pos = 9 * c + r;

          if (c > 0)
          {
            if (MainEntity.Kind.Field == field_map_[array_pos] &&
               MainEntity.Kind.Field != field_map_[array_pos - 9])
            {
              empty_length_up++;
            }
            else if (empty_length_up > 0)
            {
              CreatePlate(empty_length_up, c, r, PlatePos.Up);
              empty_length_up = 0;
            }
          }


          if (c < field_height_ - 1)
          {
            if (MainEntity.Kind.Field == field_map_[array_pos] &&
               MainEntity.Kind.Field != field_map_[array_pos + 9])
            {
              empty_length_down++;
            }
            else if (empty_length_down > 0)
            {
              CreatePlate(empty_length_down, c, r, PlatePos.Down);
              empty_length_down = 0;
            }
          }
        }

        if (empty_length_up > 0)
        {
          // A run that reaches the last column is closed with col = 9, one past column 8.
          CreatePlate(empty_length_up, c, (int)field_width_, PlatePos.Up);
        }

        if (empty_length_down > 0)
        {
          CreatePlate(empty_length_down, c, (int)field_width_, PlatePos.Down);
        }
      }
      #endregion

      #region 縦と横を組み合わせる
      // 縦の端っこにプレートを作る  
      for (int r = 0; r < field_width_; ++r)
      {
        // Applies the same run logic down each column, for Left and Right faces against the
        // neighbouring column. Here row is one past the run's last row, column 0 gets no Left
        // plates and column 8 gets no Right plates.
        int empty_length_left = 0;
        int empty_length_rigth = 0;
        for (int c = 0; c < field_height_; ++c)
        {
          int array_pos = r + c * 9;
          if (r > 0)
          {
            // 左、右
            if (MainEntity.Kind.Field == field_map_[array_pos] &&
                MainEntity.Kind.Field != field_map_[array_pos - 1])
            {
              empty_length_left++;
            }
            else if (empty_length_left > 0)
            {
              CreatePlate(empty_length_left, c, r, PlatePos.Left);
              empty_length_left = 0;
            }
          }

          if (r < field_width_ - 1)
          {
            // 左、右
            if (MainEntity.Kind.Field == field_map_[array_pos] &&
                MainEntity.Kind.Field != field_map_[array_pos + 1])
            {
              empty_length_rigth++;
            }
            else if (empty_length_rigth > 0)
            {
              CreatePlate(empty_length_rigth, c, r, PlatePos.Right);
              empty_length_rigth = 0;
            }
          }
        }

        // 左、右
        if (empty_length_left > 0)
        {
          // A run that reaches row 19 is closed with row = 20.
          CreatePlate(empty_length_left, (int)field_height_, r, PlatePos.Left);
        }

        if (empty_length_rigth > 0)
        {
          CreatePlate(empty_length_rigth, (int)field_height_, r, PlatePos.Right);
        }
      }
      #endregion
      #endregion
    }
    /// <summary>
    /// 位置や向きを修正して
    /// </summary>
    /// <param name="length"></param>
    /// <param name="row"></param>
    /// <param name="col"></param>
    /// <param name="plate_pos"></param>
    private void CreatePlate(int length, int row, int col, PlatePos plate_pos)
    {
      // 1ブロックの大きさ
      float block_size_x = 1.0f;
      // The base position for (row, col) before adjustment is x = -4.5 + col, the left edge of
      // that column, and z = 19 - row, the block centre z of that row.
      float block_size_z = 1.0f;
      // フィールドの左端
      float col_offset_x = -field_width_ * block_size_x * 0.5f;
      // フィールドの天井
      float col_offset_z = field_height_ - block_size_z;
      // プレーンの大きさ
      Vector3 plate_scale = Vector3.one;
      // 設置座標の計算
      Vector3 plate_pos_local = new Vector3(
        col_offset_x + col * block_size_x,
        0.5f,
        col_offset_z - row * block_size_z
        );
      // デフォルト向きは上
      Vector3 euler_angle = Vector3.zero;

      #region 場合わけして座標を再計算する
      switch (plate_pos)
      {
        case PlatePos.Left:
          // 左側にある壁
          {
            // ずらす
            plate_pos_local.z += block_size_z * length * 0.5f;
            // Row is one past the run, so adding half the run length plus half a block centres the
            // plate on the run. For rows 4 to 6 (row = 7, length 3): z = 12 + 1.5 + 0.5 = 14, the
            // centre of those rows.
            plate_pos_local.z += block_size_z * 0.5f;

            euler_angle.z += 90;
            plate_scale.z *= length;
          }
          break;
        case PlatePos.Right:
          // 右側にある壁
          {
            plate_pos_local.z += block_size_z * length * 0.5f;
            plate_pos_local.z += block_size_z * 0.5f;

            // Right uses Left's z centring, moves one block right onto the cells' right edge, and
            // turns the plate the opposite way about z.
            plate_pos_local.x += block_size_x;
            euler_angle.z -= 90;
            plate_scale.z *= length;
          }
          break;
        case PlatePos.Up:
          // 上部にある壁
          {
            // Col is one past the run, so backing off half the length centres the plate. For
            // columns 2 to 4 (col = 5, length 3): x = 0.5 - 1.5 = -1. The half-block z shift puts
            // the plate on the face toward the previous row.
            plate_pos_local.x -= block_size_x * length * 0.5f;
            plate_pos_local.z += block_size_z * 0.5f;

            euler_angle.x += 90;
            plate_scale.x *= length;
          }
          break;
        case PlatePos.Down:
          // 下部の壁
          {
            plate_pos_local.x -= block_size_x * length * 0.5f;
            // Mirrors Up, shifting half a block toward the next row and rotating the opposite way
            // about x.
            plate_pos_local.z -= block_size_z * 0.5f;
            euler_angle.x -= 90;
            plate_scale.x *= length;
          }
          break;
        case PlatePos.Top:
          // フィールドの上部にある壁
          {
            // For Top, col is the run's last column, which is why one block is added back. For
            // columns 3 to 5 (col = 5, length 3): x = 0.5 - 0.5 = 0. The plate lies flat, raised
            // to y = 1.
            plate_pos_local.x -= block_size_x * length * 0.5f - block_size_x;
            plate_pos_local.y = 1f;
            plate_scale.x *= length;
          }
          break;
      }
      #endregion
      #region 壁用の当たり判定を作る
      // The plate prefab is loaded on first use and kept for later builds.
      if (!collision_plate_res_)
      {
        collision_plate_res_ = ResourceManager.Load<GameObject>("Field/CollisionPlane", ResourceType.Field, ResourceManager.ResExt.prefab);
      }

      GameObject plate = Instantiate(collision_plate_res_);

      plate.transform.position = plate_pos_local;
      plate.transform.rotation = Quaternion.Euler(euler_angle);
      plate.transform.localScale = plate_scale;
      // The values were written while the plate had no parent, so SetParent with
      // worldPositionStays false keeps them as local coordinates under static_collisions_.
      plate.transform.SetParent(static_collisions_.transform, false);
      #endregion
    }

    /// <summary>
    /// 空いている座標を取得する
    /// </summary>
    /// <returns></returns>
    public Vector3 GetEmptyPos(float radius,
                               int min_width = 0, int max_width = 0,
                               int min_height = 0, int max_height = 0)
    {
      // Draws up to 1000 random points and returns the first one CheckEmptyPos accepts, with y =
      // 0. The x range is the field width narrowed by min_width and max_width; z runs from
      // touch_ground_line plus min_height to the field height minus max_height. After 1000 misses
      // it logs a warning and returns Vector3.zero.
      Vector3 ret_vec = Vector3.zero;

      // 無限ループ怖いので、1000回に設定
      for (int i = 0; i < 1000; ++i)
      {
        // フィールドの四隅のギリギリを取得しているので、ぶつかる
        float pick_x = UnityEngine.Random.Range((FieldWidthMin + min_width), (FieldWidthMax - max_width));
        float pick_z = UnityEngine.Random.Range((touch_ground_line + min_height), (FieldHeightMax - max_height));

        if (CheckEmptyPos(pick_x, pick_z))
        {
          ret_vec.x = pick_x;
          ret_vec.z = pick_z;
          return ret_vec;
        }
      }
      Util.LogWarning("空の座標を取得するのに1000回もループを回してます、何か不備があるかもしれません");
      return Vector3.zero;
    }

    /// <summary>
    /// その座標が空いているかどうか
    /// 4隅をチェックするので、壁家知らないかどうかを調べるようになっている
    /// 当たり判定としては使用できないのでご注意を
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public bool CheckEmptyPos(Vector3 pos)
    {
      return CheckEmptyPos(pos.x, pos.z);
    }
    public bool CheckEmptyPos(float x, float z)
    {
      // A point is accepted only if all four corners of a one-unit square centred on it fall in
      // empty in-field cells.
      return CheckEmptyPosCore(x - 0.5f, z - 0.5f) && //手前の左側
             CheckEmptyPosCore(x + 0.5f, z - 0.5f) && // 手前の右側
             CheckEmptyPosCore(x - 0.5f, z + 0.5f) && // 奥の左側
             CheckEmptyPosCore(x + 0.5f, z + 0.5f);   // 奥の右側
    }

    private bool CheckEmptyPosCore(float x, float z)
    {
      // Both coordinates are rounded up before mapping. With width 9, x then becomes a
      // half-integer that the int cast truncates; for example, x = -4.2 rounds to -4, becomes 0.5,
      // and maps to column 0.
      x = Mathf.Ceil(x);
      z = Mathf.Ceil(z);
      x += field_width_ * 0.5f;
      // ガター記号より値が小さい
      if (x < 0 || x > field_width_)
      {
        return false;
      }

      // For example, z = 0.4 rounds up to 1 and maps to row 19; anything that rounds to 0 or
      // below, or above 20, is outside.
      if (z <= 0 || z > field_height_)
      {
        return false;
      }

      // Z = 20 maps to row 0. The bound check stops z = 0, which would give row 20, outside the
      // 180-entry map.
      int array_pos = (int)(field_height_ - z) * (int)field_width_ + (int)x;
      if (field_map_[array_pos] == MainEntity.Kind.None)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// フィールドの広さを元に、座標に出力
    /// </summary>
    /// <param name="ref_pos">ref</param>
    /// <param name="width_min_add">足すほうは小さく</param>
    /// <param name="width_max_sub">引くほうは大きく</param>
    public void ClampFieldSize(ref Vector3 ref_pos,
                               float width_min_add = 0, float width_max_sub = 0,
                               float height_min_add = 0, float height_max_sub = 0)
    {
      // Clamps x to [-4.5 + width_min_add, 4.5 - width_max_sub] and z to [height_min_add, 20 -
      // height_max_sub], so with margins of 1, x = -6 becomes -3.5. The max checks run after the
      // min checks, so the max bound wins if the two cross. Y is always set to 0.
      if (ref_pos.x < FieldWidthMin + width_min_add)
      {
        ref_pos.x = FieldWidthMin + width_min_add;
      }

      if (ref_pos.x > FieldWidthMax - width_max_sub)
      {
        ref_pos.x = FieldWidthMax - width_max_sub;
      }

      if (ref_pos.z < FieldHeightMin + height_min_add)
      {
        ref_pos.z = FieldHeightMin + height_min_add;
      }

      if (ref_pos.z > FieldHeightMax - height_max_sub)
      {
        ref_pos.z = FieldHeightMax - height_max_sub;
      }

      ref_pos.y = 0;
    }
  };
};
