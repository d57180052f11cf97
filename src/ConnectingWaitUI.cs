/*
 * Wait panel that closes itself on the first frame it is open once NetworkManager no longer
 * reports the connecting UI as enabled.
 */
using UnityEngine;


namespace app {
//----------------------------------------------------------------------------------

public class ConnectingWaitUI : UiBehaviour {

	//----------------------------------------

	public override void Open() {
		base.Open();
	}
	public override void Close() {
		base.Close();
	}
	//----------------------------------------

	void Update() {
		if( Enable == false ) { return; }
		if( NetworkManager.IsEnableConnectingUI() ) { return; }

		Close();
	}
}

//----------------------------------------------------------------------------------

} // namespace app {
