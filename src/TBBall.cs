/*
 * Holds the controller and flags it as a runner when the ball's exact type is RunnerBall.
 */
using UnityEngine;

public class TBBall : MonoBehaviour
{

	public TBController _control;
	public TBController control
	{
		get { return _control; }
		set
		{
			_control		= value;
			if(this.GetType() == typeof(RunnerBall))
			{
				_control.isRunner		= true;
			}
		}
	}
}
