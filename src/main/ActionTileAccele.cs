/*
 * Copies the configured acceleration speed and right brake power onto the entity's
 * GimmickTileAccele in Initialize. If the entity has none, it logs an error and does nothing else.
 */
using UnityEngine;

namespace app.main
{
public class ActionTileAccele : Action
{
	private	GimmickTileAccele	tile_;
		
	[SerializeField] float	right_brake_power_	= 0.0f;
	[SerializeField] float	accele_speed_		= 20.0f;
		
	public float	AcceleSpeed
	{
		set { accele_speed_		= value; }
		get { return accele_speed_; }
	}
		
	public float	RightBrakePower
	{
		set { right_brake_power_	= value; }
		get { return right_brake_power_; }
	}
		
	public override void	AwakeAbs()
	{
	}
		
	public override void	Initialize()
	{
		tile_	= ent_ref_.EntityIns.GetComponent<GimmickTileAccele>();
			
		if (tile_ == null)
		{	// タイルギミックに、このアクションは設定できない
			Util.LogError("加速タイルギミックにしかこのアクションは設定できません");
			return;
		}
			
		// Values changed through the properties after Initialize are not pushed to the tile.
		tile_.AcceleSpeed				= accele_speed_;
		tile_.RightBrakePower			= right_brake_power_;
	}
}
}
