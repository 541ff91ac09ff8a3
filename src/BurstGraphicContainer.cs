/*
 * Scene singleton holding references to burst effects. The first instance to run Start becomes me,
 * and later instances are ignored.
 */
using UnityEngine;

public class BurstGraphicContainer : MonoBehaviour 
{
	public static BurstGraphicContainer me;

	public BurstGraphic kamakaze;
	public BurstGraphic speeeed;
	public BurstGraphic tailfail;
	public BurstGraphic win;
	public BurstGraphic[] numberedBursts;

	
	void Start () {
		if(me == null)
			me = this;
	}
}
