/*
 * Places a list of transforms along a CurveObject by a fraction of the curve's length. The
 * fractions are either spread evenly or taken per object. Each object is then offset by its own
 * vector, or swung around the curve at its own angle and distance, and it can be turned to face
 * along the curve. Six lists run in parallel, one entry per object at the same index. AddObject
 * and RemoveObject change all six together, so UpdatePlacement(i) can read entry i from each list
 * it uses. While updatePlacement is on, UpdatePlacement is registered on the curve's
 * UpdateAdditions delegate, so the whole set is placed again whenever the curve invokes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurvePopulator : MonoBehaviour {
	public CurveObject placementCurve;
	public List<Transform> placedObjects = new List<Transform>();
	public List<float> objectPlacement = new List<float>();
	public List<Vector3> objectPlacementOffset = new List<Vector3>();
	
	public bool aroundCurve = false;
	public bool onSurface = false;
	
	[SerializeField]
	public bool orientObjects = false;
	public bool useOrientationOffsets = false;
	
	public Vector3 universalOrientationOffset = new Vector3();
	
	[SerializeField]
	public bool placeEvenly = true;
	public bool placeOnEnds = true;
	
	public List<float> angleAroundCurve = new List<float>();
	public List<float> distanceFromCurve = new List<float>();
	
	[SerializeField]
	public bool _updatePlacement = true;
	
	public List<Vector3> orientationOffsets = new List<Vector3>();
	
	public bool ShowListOfObjects = false;
	
	/// <summary>
	/// Changing the flag also adds or removes the handler on the current curve. A curve assigned
	/// later is not subscribed until Awake runs or the flag changes again.
	/// </summary>
	public bool updatePlacement {
		get{return _updatePlacement;}
		set {
			if (_updatePlacement != value) {
				if(placementCurve){
					if(_updatePlacement){
						placementCurve.UpdateAdditions -= this.UpdatePlacement;
					}else{
						// The handler is removed before it is added, so turning the flag on again
						// leaves only one registration.
						if(placementCurve.UpdateAdditions != null){ placementCurve.UpdateAdditions -= this.UpdatePlacement;}
						placementCurve.UpdateAdditions += this.UpdatePlacement;
					}
				}
				_updatePlacement = value;
			}
		}
	}
	
	void Awake(){
		// Make sure to get the curve
		if(!placementCurve){
			placementCurve = GetComponent<CurveObject>();
		}
		// To allow for dynamic updates to the line
		if(!placementCurve){
			return;
		}
		// Any earlier registration is removed first, so a repeated Awake does not make the curve
		// call UpdatePlacement twice per update.
		if(placementCurve.UpdateAdditions != null){
			placementCurve.UpdateAdditions -= this.UpdatePlacement;
		}
		if(updatePlacement){
			placementCurve.UpdateAdditions += this.UpdatePlacement;
		}
	}
	
	public void UpdatePlacement(){
		for(int i = 0; i < placedObjects.Count; i++){
			UpdatePlacement(i);
		}
	}
	
	public void UpdatePlacement(int i){
		// With 5 objects and placeOnEnds, inc is 1/4, so the fractions are 0, .25, .5, .75 and 1.
		// Without placeOnEnds, inc is 1/6 and i is shifted by one, giving 1/6 to 5/6 and leaving
		// both ends empty. Max(1, …) keeps a single object at inc 1 instead of dividing by zero.
		float inc = 1f/Mathf.Max(1, placedObjects.Count-1 + (placeOnEnds ? 0 : 2));
		
		float percentAlongCurve = placeEvenly ? (i + (placeOnEnds ? 0 : 1)) * inc : objectPlacement[i];
		
		// Set the position
		if(aroundCurve){
			// The radial offset lies in the world XZ plane at angleAroundCurve[i], read as
			// radians. With onSurface, the curve's surface distance at that fraction is added to
			// the object's own distance.
			placedObjects[i].position = placementCurve.GetCurveLengthDistributedLerp(0,1,percentAlongCurve) + 
				new Vector3(Mathf.Cos(angleAroundCurve[i]), 0, Mathf.Sin(angleAroundCurve[i])) * (distanceFromCurve[i] + (onSurface ? placementCurve.GetSurfaceDistance(percentAlongCurve) : 0));
		}
		else
		{
			placedObjects[i].position =  placementCurve.GetCurveLengthDistributedLerp(0,1,percentAlongCurve) + objectPlacementOffset[i];
		}
		
		// Orient the object
		if(orientObjects)
		{
			// Use the individual orientation offsets or the universal
			if(useOrientationOffsets)
			{
				// The Euler offset is multiplied on the right, so it turns the object within the
				// frame that faces along the curve, not around world axes.
				placedObjects[i].rotation = Quaternion.LookRotation(placementCurve.GetDirection(percentAlongCurve, .005f).normalized) *
					Quaternion.Euler(orientationOffsets[i]);
			}
			else
			{
				placedObjects[i].rotation = Quaternion.LookRotation(placementCurve.GetDirection(percentAlongCurve, .005f).normalized) *
					Quaternion.Euler(universalOrientationOffset);
			}
		}
	}
	
	public void SetObjectPlacementAsEven()
	{
		for(int i = 0; i < placedObjects.Count; i++)
		{
			// Writes the same spacing that placeOnEnds uses into objectPlacement, so the layout
			// survives when placeEvenly is switched off.
			objectPlacement[i] = i * (1f / Mathf.Max(1, placedObjects.Count - 1));
		}
	}
	
	public void SetObjectOrientationAsUniversal()
	{
		for(int i = 0; i < placedObjects.Count; i++)
		{
			orientationOffsets[i] = universalOrientationOffset;
		}
	}
	
	/// <summary>
	/// Returns the new object's index, which is its index in every parallel list. All its other
	/// entries start at zero.
	/// </summary>
	public int AddObject(Transform AddedObject){
		int idx = placedObjects.Count;
		
		placedObjects.Add(AddedObject);
		objectPlacement.Add(0);
		angleAroundCurve.Add(0);
		distanceFromCurve.Add(0);
		orientationOffsets.Add(Vector3.zero);
		objectPlacementOffset.Add(Vector3.zero);
		
		return idx;
	}
	
	public void RemoveObject(Transform toRemove){
		// A transform not in the list gives -1, which RemoveAt rejects with an exception.
		int idx = placedObjects.IndexOf(toRemove);
		RemoveObject(idx);
	}
	
	public void RemoveObject(int index){
		placedObjects.RemoveAt(index);
		objectPlacement.RemoveAt(index);
		angleAroundCurve.RemoveAt(index);
		distanceFromCurve.RemoveAt(index);
		orientationOffsets.RemoveAt(index);
		objectPlacementOffset.RemoveAt(index);
	}
}
