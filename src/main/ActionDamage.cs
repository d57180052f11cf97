/*
 * Shakes the object sideways for a while after Damage is called, then puts it back where it
 * started. Damage enables and restarts both timers. Update advances them by 1 each frame, moves
 * the transform along x by power, flips direction at half and at the end of each shake period, and
 * calls Stop when the damage timer runs out.
 */
using app;
using app.main;
using UnityEngine;

namespace app.main
{
public class ActionDamage : Action 
{
    /// <summary>
    /// Sum of all offsets applied since the last Stop. Stop translates by its negation so the shake
    /// leaves no drift; for example, +0.2, +0.2 and -0.2 add up to 0.2, which Stop undoes with
    /// -0.2.
    /// </summary>
    private float shake_x;  //総移動距離

	[SerializeField] private float power = 0.2f;  //移動距離

	[SerializeField] private Timer damage_timer = new Timer(30f, 1f);

	[SerializeField] private Timer shake_timer = new Timer(4f, 1f);

    private float shake_vec = 1f;
	// Use this for initialization
	public override void AwakeAbs()
	{
        damage_timer.SetEnable(false);
        shake_timer.SetEnable(false);
	}
	
	// Update is called once per frame
	public void Update () 
	{
		if(damage_timer.is_enable == true)
		{
            damage_timer.Update(1f);
            shake_timer.Update(1f);
           
            if(damage_timer.is_zero==true)
            {
                Stop();
                return;
            }

            if(shake_timer.time_count == shake_timer.time_max*0.5f)
            {
                shake_vec *=  -1;
            }

            if(shake_timer.is_zero)
            {
                shake_vec  *= -1;
                shake_timer.Restart();
            }

            float posx = shake_vec*power;
            transform.Translate( posx,0,0 );
            shake_x += posx;
        }
	}

    public void Stop()
    {
        damage_timer.SetEnable(false);
        shake_timer.SetEnable(false);
        transform.Translate( -shake_x,0,0 );
        shake_x = 0;
    }

    /// <summary>
    /// Calling this again during a shake restarts both timers but keeps shake_x, so Stop still
    /// returns to the original position.
    /// </summary>
    public void Damage( float dmg )
    {
        damage_timer.SetEnable(true);
        shake_timer.SetEnable(true);
        damage_timer.Restart();
        shake_timer.Restart();
        return;
    }
}
}
