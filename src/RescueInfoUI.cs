/*
 * Fills the rescued-character info panel when it opens: the character sprite and name from
 * RescueManager, plus the owner's name when the owner is found among the known friends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class RescueInfoUI : UiBehaviour
    {
        [SerializeField] Image chara_image_ = null;
        [SerializeField] Text chara_name_ = null;
        [SerializeField] Text player_name_caption_;
        [SerializeField] Text player_name_;
        public override void Open() 
        {
            base.Open();

            chara_image_.sprite=RescueManager.RescueCharaSprite;

            // user stays null unless RescueCharaData exists, its FriendId is non-empty and that id
            // is a key in AppFriends. Checking ContainsKey first keeps the indexer from throwing
            // on an unknown id.
            NetworkManager.UserInfo user = null;
            if(RescueManager.RescueCharaData != null && !string.IsNullOrEmpty(RescueManager.RescueCharaData.FriendId) && NetworkManager.AppFriends.ContainsKey( RescueManager.RescueCharaData.FriendId) )
            {
                user=NetworkManager.AppFriends[RescueManager.RescueCharaData.FriendId];
            }


            // The owner caption and name show only when the rescued character's owner (FriendId) is
            // a known friend.
            if(user != null )
            {
                player_name_caption_.gameObject.SetActive(true);
                player_name_.gameObject.SetActive(true);
                player_name_.text = user.Name;
            } 
            else
            {
                player_name_caption_.gameObject.SetActive(false);
                player_name_.gameObject.SetActive(false);
            }
            // Without character data, the name text keeps whatever it showed before.
            if(RescueManager.RescueCharaData != null  )
            {
                chara_name_.text = CharaCreateUtil.GetCharaNameForIndex( RescueManager.RescueCharaData.Param.name_index) ;
            }
        }
    }
}
