/*
 * Shows a user's profile picture and name in a child Image and Text. The data comes from
 * NetworkManager.Me when IsPlayer is set and from UserInfo otherwise. While logged in, Update
 * fills in the name and, once the icon has arrived, the icon; until then it shows
 * NetworkManager.DummyIcon with a spinning loading child. After logout the default sprite and name
 * come back. is_set_icon_ and is_set_text_ keep Update from reassigning once set, and RefreshIcon
 * applies the current data immediately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app {
public class FacebookIcon : MonoBehaviour {
	[SerializeField]
	private Sprite default_icon_;
	[SerializeField]
	private bool is_player_ = true;

	private Image image_;
	private Text text_ = null;
    private RectTransform loading_image_ = null;

    private bool is_set_icon_ = false;
    private bool is_set_text_ = false;

	public bool IsPlayer
	{
		set
		{
			is_player_ = value;
		}
		get
		{
			return is_player_;
		}
	}

	/// <summary>
	/// Found on first access with GetComponentInChildren, which also checks this object, and cached
	/// afterwards.
	/// </summary>
	public Image CachedImage { get { return image_ ?? (image_ = GetComponentInChildren<Image>()); } }
	public Text CachedText { get { return text_ ?? (text_ = GetComponentInChildren<Text>()); } }

	public NetworkManager.UserInfo UserInfo { get; set; }
	public NetworkManager.UserInfo CurrentUserInfo { get { return IsPlayer ? NetworkManager.Me : UserInfo; } }
	
	void ResetIcon()
	{
		// イメージを差し替え
		if (CachedImage) { CachedImage.sprite = default_icon_; }
		// テキスト差し替え
		if (CachedText) {
			if(IsPlayer) {
				// The local player falls back to a localized placeholder name, while other users
				// show blank text.
				CachedText.text = TextManager.GetText("MSG_UI_HIGH_SCORES_PLAYER_NAME");
			}
			else {
				CachedText.text = string.Empty;
			}
		}
		
		is_set_icon_ = false;
		is_set_text_ = false;
	}

	public void RefreshIcon()
	{
		if(NetworkManager.LoggedIn)
		{
			// ユーザー情報があれば
			if(CurrentUserInfo != null)
			{
				// イメージを差し替え
				bool icon_ready = CurrentUserInfo.Icon != null && loading_image_ == null;
				// The real icon is applied here only when no loading spinner exists; otherwise
				// Update swaps it in and destroys the spinner as well.
				if(CachedImage && icon_ready) { CachedImage.sprite = CurrentUserInfo.Icon; }
                // テキストを差し替え
                if (CachedText) { CachedText.text = CurrentUserInfo.Name; }

                is_set_icon_ = icon_ready;
			}
			// ユーザー情報がなければ
			else
			{
				// イメージ消去
				if(CachedImage) { CachedImage.sprite = null; }

				// テキスト消去
				if(CachedText)
				{
					CachedText.text = string.Empty;
				}
			}
		}
		// もしセットしていたら
		else if(is_set_icon_)
		{
			// リセット
			ResetIcon();
		}
	}

    /// <summary>
    /// 演出時のみのSEを追加
    /// </summary>
    public void OnDemoVanish()
    {
        SoundManager.PlaySE(SEDef.Tag.SE_RETREAT_LP, false);
    }
    public void OnDemoArrival()
    {
        SoundManager.PlaySE(SEDef.Tag.SE_GATTCHA, false);
    }

    // Use this for initialization
	void Start () 
	{
		// リセット
		ResetIcon();
	}
	// Update is called once per frame
	void Update () 
	{
		if (NetworkManager.LoggedIn)
		{
            // アイコンがセットしてなければ
            if(!is_set_icon_)
            {
                // ユーザー情報が読み込めててイメージがあって表示しているイメージが違っていてユーザーイメージがnullじゃなければ
                if (CurrentUserInfo != null && CachedImage && CachedImage.sprite != CurrentUserInfo.Icon && CurrentUserInfo.Icon != null)
                {
                    // アイコン変更
                    CachedImage.sprite = CurrentUserInfo.Icon;
                    // 読み込み中のアイコンがセットしていたら
                    if (loading_image_ != null)
                    {
                        // 非表示にして削除
                        loading_image_.gameObject.SetActive(false);
                        // Detaching before Destroy removes the spinner from the hierarchy at once,
                        // because Destroy only takes effect at the end of the frame.
                        loading_image_.SetParent(null);
                        GameObject.Destroy(loading_image_.gameObject);
                        loading_image_ = null;
                    }

                    is_set_icon_ = true;
                }

                // まだユーザーイメージを変えていなくてイメージがあって表示しているイメージが違っていたら
                if (!is_set_icon_ && CachedImage && CachedImage.sprite != NetworkManager.DummyIcon)
                {
                    // ダミーロード中アイコンにする
                    CachedImage.sprite = NetworkManager.DummyIcon;
                    // ロード中アイコンがnull状態なら
                    if (loading_image_ == null)
                    {
                        // ローディングをつける
                        loading_image_ = GameObject.Instantiate(NetworkManager.DummyIconLoading);
                        loading_image_.SetParent(CachedImage.transform, false);
                        loading_image_.gameObject.SetActive(true);
                    }
                }
            }

            // テキストがセットしてなければ
            if (!is_set_text_)
            {
                // ユーザー情報とテキストがあれば
                if (CurrentUserInfo != null && CachedText)
                {
                    // テキスト変更
                    CachedText.text = CurrentUserInfo.Name;

                    // Without user info the flag stays false, so the name is retried every frame
                    // while the text is kept blank.
                    is_set_text_ = true;
                }
                // テキストがあったら
                else if (CachedText)
                {
                    // テキストを消去
                    CachedText.text = string.Empty;
                }
            }
		}
		// リセットするか
		else if(is_set_icon_ || is_set_text_)
		{
			// リセット
			ResetIcon();
		}

        //! アイコン回転
        if (loading_image_ != null)
        {
            Vector3 angle = loading_image_.transform.eulerAngles;
            // Turns the loading indicator clockwise by 10 degrees each frame, so its speed depends
            // on the frame rate.
            angle.z -= 10.0f;
            loading_image_.transform.eulerAngles = angle;
        }
	}
}

}
