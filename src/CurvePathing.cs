/*
 * Lays a curve's control points each frame as a guide tube: it starts playerForwardDistance ahead
 * of the player, leaves in the player's facing, and bends to end targetForwardDistance short of the
 * target. Without a player or target the curve is left where it is.
 */
using UnityEngine;

public class CurvePathing : MonoBehaviour {
	public Transform player;
	public Transform target;
	public float playerForwardDistance;
	public float targetForwardDistance;
	public CurveObject pathCurve;

	void Update(){
		if(pathCurve == null)
			pathCurve = GetComponent<CurveObject>();
		if(pathCurve == null || player == null || target == null)
			return;
		int count = pathCurve.curveControlPoints.Count;
		if(count == 0)
			return;

		Vector3 start = player.position + player.forward * playerForwardDistance;
		Vector3 toTarget = target.position - start;
		Vector3 end = target.position - (toTarget.sqrMagnitude > 0f ? toTarget.normalized : player.forward) * targetForwardDistance;
		Vector3 handle = start + player.forward * ((end - start).magnitude * 0.5f);

		for(int i = 0; i < count; i++){
			GameObject point = pathCurve.curveControlPoints[i];
			if(point == null)
				continue;
			float t = count > 1 ? (float)i / (count - 1) : 0f;
			point.transform.position = (1 - t) * (1 - t) * start + 2 * (1 - t) * t * handle + t * t * end;
		}
	}
}
