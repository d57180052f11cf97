/*
 * Credits panel that resets its scroll view to the top on every open. It shows the Twitter button
 * only when the saved language is Japanese, and opens external pages whose addresses come from
 * GameManager.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using UnityEngine.UI;


namespace app {
//----------------------------------------------------------------------------------

public class CreditUI : UiBehaviour {


	//----------------------------------------

	[SerializeField] private ScrollRect scroll_list_view_ = null;
	[SerializeField] private GameObject twitter_button_ = null;

	//----------------------------------------
	public override void Open()
	{
		base.Open();

		// スクロールバーを上へ持って行くことで一番最後の一番下にあるコンテンツを表示されないようする
		scroll_list_view_.verticalNormalizedPosition = 1.0f;
		// A normalized position of 1 is the top, and clearing velocity stops leftover inertia from
		// scrolling the list away again.
		scroll_list_view_.velocity = Vector2.zero;

		// The saved language is stored as an int, so the enum is cast to compare.
		if( SaveDataManager.PlayData.Language == (int)SystemLanguage.Japanese )
		{
			twitter_button_.SetActive( true );
		}else
		{
			twitter_button_.SetActive( false );
		}
	}

	public void LinkTwitterPage()
	{
		Application.OpenURL( GameManager.GetOfficialTwitterURL() );
	}

	public void LinkFacebookPage()
	{
		Application.OpenURL( GameManager.GetOfficialFacebookURL() );
	}

	public void LinkCompanyPage()
	{
		Application.OpenURL( GameManager.GetCompanyURL() );
	}

	public void LinkAppOfficialPage()
	{
		Application.OpenURL( GameManager.GetOfficialSiteURL() );
	}

	//----------------------------------------
	void Start() {
	}
}
//----------------------------------------------------------------------------------

} // namespace app {
