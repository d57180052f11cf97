/*
 * Builds four wall colliders around the touch area for the mallet. Start first matches this
 * object's position and XZ scale to the FieldManager's touch plane. It then derives wall positions
 * and scales from that footprint and instantiates the wall prefab once per entry as children of
 * the FieldManager. MainGameScene.FieldMng and its FieldTouch must therefore be ready when Start
 * runs.
 */
using UnityEngine;

namespace app.main
{
  public class MalletField : MonoBehaviour
  {
    /// <summary>
    /// 棍棒を打とうとして空ぶった時用のコリジョン
    /// </summary>
    [SerializeField]
    GameObject mallet_wall_resource;
    /// <summary>
    /// Start fills this array in table order: left, right, far and near walls. Its length sets how
    /// many walls are made, so it must not exceed the four entries in pos_table and local_scale.
    /// </summary>
    public GameObject[] mallet_walls = new GameObject[4];


    private void Start()
    {
      {
        GameObject plate = MainGameScene.FieldMng.FieldTouch;

        transform.position = new Vector3(plate.transform.position.x, 0, plate.transform.position.z);
        transform.localScale = new Vector3(plate.transform.localScale.x, 0.1f, plate.transform.localScale.z);

      }
      {
        Vector3 mallet_wall_scale = transform.localScale;
        mallet_wall_scale.y = 2.0f;

        // マレットの判定は大きい
        float mallet_x = 1.0f;
        float mallet_z = 1.0f;

        // プレイスペースの端だと、棍棒の判定が作れないので横に伸ばす
        Vector3 left_pos = new Vector3(
          (mallet_wall_scale.x * 0.5f),
          (mallet_wall_scale.y * 0.5f),
          (mallet_wall_scale.z * 0.5f + mallet_x)
          );

        // With a touch plane scaled (9, _, 6), the side walls get scale (1, 2, 7) and the far and
        // near walls get (9, 2, 1).
        Vector3 left_scale = new Vector3(
          mallet_z,
          mallet_wall_scale.y,
          (mallet_wall_scale.z + (mallet_z * mallet_x)) // 角を削って横に伸ばす、縦は足を反対側と沿わせる
          );

        // 横にマレットの判定を伸ばす
        Vector3 side_pos = new Vector3(
          mallet_wall_scale.x,
          mallet_wall_scale.y,
          mallet_z);

        float top_height = mallet_wall_scale.y * 0.5f;

        // The side-wall x works out to ±(half the width - 0.5), so with width 9 the walls are
        // centred at ±4 and span 3.5 to 4.5, just inside the plane's edges. The far and near walls
        // sit on the plane's z edges.
        Vector3[] pos_table =
        {
          new Vector3( -left_pos.x + mallet_x - ( left_scale.x * 0.5f ), top_height, transform.position.z ), // 左側
          new Vector3(  left_pos.x - (mallet_x) + (left_scale.x * 0.5f), top_height, transform.position.z ), // 右
          new Vector3( 0.0f, top_height, transform.position.z + transform.localScale.z * 0.5f),              // 上側
          new Vector3( 0.0f, top_height, transform.position.z - transform.localScale.z * 0.5f),              // 下側
        };

        Vector3[] local_scale = new Vector3[]
        {
          left_scale,
          left_scale,
          side_pos,
          side_pos,
        };

        for (int i = 0; i < mallet_walls.Length; ++i)
        {
          mallet_walls[i] = Instantiate(mallet_wall_resource, pos_table[i], Quaternion.identity);
          mallet_walls[i].transform.localScale = local_scale[i];
          // SetParent with worldPositionStays false makes the positions and scales given at
          // instantiation local to the FieldManager's transform.
          mallet_walls[i].transform.SetParent(MainGameScene.FieldMng.transform, false);
        }

        // マレットのコリジョンは大きめにする
        foreach (GameObject wall in mallet_walls)
        {
          // Sets each BoxCollider to a unit box, so the collider spans the whole scaled wall.
          wall.GetComponent<BoxCollider>().size = new Vector3(1, 1, 1);
        }
      }
    }

    /// <summary>
    /// ポインターが押されたら呼ばれる
    /// </summary>
    void OnMouseDown()
    {
    }

    /// <summary>
    /// ポインターが離れたら呼ばれる
    /// </summary>
    void OnMouseUp()
    {
    }
  }
}
