/*
 * Counts a kill chain. AddChainCount raises the count, records the best in chain_count_max and
 * restarts chain_timer_ from the rule setting. Update drops the count to zero once the timer
 * reaches zero, unless fever is active.
 */
using UnityEngine;

namespace app.main
{
public class	MainChain
{
	public	Timer					chain_timer_	= new Timer();	// 次のキャラを倒してから連鎖カウントを維持する時間
	public	int						chain_count { get; private set; }
	public	int						chain_count_max { get; private set;}
	public	bool 					is_enable_ { set; get; }

	/// <summary>連鎖カウントを０にする</summary>
	public void ClearChainCount()
	{
		chain_count = 0;
	}

	/// <summary>初期化</summary>
	public void	Initialize()
	{
		is_enable_	= true;
	}

	/// <summary>更新</summary>
	public void	Update()
	{
		if (!is_enable_)	return;
		// 一定時間コンボ表示がされていなかったらリセット
		if (chain_timer_.is_zero && !MainGameScene.Fever.is_fever)
		{
			// chain_count_max is left as it is.
			chain_count = 0;
		}
		else
		{
			chain_timer_.Update(Util.update_frame);
		}
	}
		
	/// <summary>連鎖数を加算</summary>
	public void	AddChainCount(int num = 1)
	{
		chain_count		+= num;

		if (chain_count > chain_count_max)
		{	// 最大値更新
			chain_count_max		= chain_count;
		}

		chain_timer_.Restart((float)MainGameSettings.Rule.chain_timer);
	}
}
}
