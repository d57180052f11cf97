/*
 * Holds one character choice and, when selected, passes its icon number to the scene's character
 * select UI.
 */
using UnityEngine;

namespace app
{
    public class CharaSelectIcon : MonoBehaviour
    {
        public int IconNo { get; set; }
        public PlayerID PlayerId { get; set; }

        public int PlayerNo
        {
            get
            {
                // A created character adds CharaCreateIndex; for example, index 2 gives
                // (int)puck_create + 2.
                return IsCreateChara ? (int)PlayerId + CharaCreateIndex : (int)PlayerId;
            }
        }

        public int CharaCreateIndex { get; set; }

        public bool IsCreateChara
        {
            get { return PlayerId == PlayerID.puck_create; }
        }

        public void OnSelect()
        {
            StageSelectScene.instance_.chara_select_ui_.OnSelectChara(IconNo);
        }
    }
}
