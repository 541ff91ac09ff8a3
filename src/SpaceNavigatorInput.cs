/*
 * Exposes the SpaceNavigator rotation as an axis, copied every frame in Update, with me set in
 * Start.
 */
using UnityEngine;

public class SpaceNavigatorInput : DeviceInput {
	#region Fields
	public static SpaceNavigatorInput me;
	public QuaternionAxis rotation = new QuaternionAxis(){
		name = "Space Navigator Rotation",
		eulerX = new FloatAxis(),
		eulerY = new FloatAxis()
	};
	#endregion
	#region MonoBehavior Functions
	void Start(){
		me = this;
	}
	
	void Update(){
		rotation.val = SpaceNavigator.Rotation;
	}
	#endregion
}
