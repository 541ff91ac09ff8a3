/*
 * A dial of the cockpit. The needle turns about needleAxis from minAngle (at minValue) to maxAngle
 * (at maxValue) as currentValue changes. Marker objects added to the dial sit at a percent of its
 * sweep, `change` out from the needle's pivot, turned by their own euler and shifted by their offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class Guage : MonoBehaviour
{
	public Transform needle;
	public Vector3 needleAxis = Vector3.forward;
	public float minAngle = -135;
	public float maxAngle = 135;
	public float minValue = 0;
	private float _maxValue = 1;
	private float _currentValue = 0;
	private Quaternion needleStart;
	private bool started = false;

	public List<GameObject> addedObjects = new List<GameObject>();
	private List<Vector3> addedEulers = new List<Vector3>();
	private List<Vector3> addedOffsets = new List<Vector3>();

	public float currentValue
	{
		set
		{
			_currentValue = value;
			UpdateNeedle();
		}
	}

	public float maxValue
	{
		set
		{
			_maxValue = value;
			UpdateNeedle();
		}
	}

	public float GetPercentFromAbstractValue(float value)
	{
		if(_maxValue == minValue)
			return 0;
		return (value - minValue) / (_maxValue - minValue);
	}

	public void AddGameObjectWithAbstractValue(float value, float change, Vector3 euler, Vector3 offset, GameObject go)
	{
		AddGameObjectWithPercent(GetPercentFromAbstractValue(value), change, euler, offset, go);
	}

	public void AddGameObjectWithPercent(float percent, float change, Vector3 euler, Vector3 offset, GameObject go)
	{
		go.transform.parent = transform;
		addedObjects.Add(go);
		addedEulers.Add(euler);
		addedOffsets.Add(offset);
		UpdateObjectPosition(addedObjects.Count - 1, percent, change);
	}

	public void UpdateObjectPosition(int index, float percent, float change)
	{
		Quaternion turn = Quaternion.AngleAxis(AngleAt(percent), needleAxis);
		Transform t = addedObjects[index].transform;
		t.localPosition = Pivot + turn * (Vector3.up * change) + addedOffsets[index];
		t.localRotation = turn * Quaternion.Euler(addedEulers[index]);
	}

	private Vector3 Pivot
	{
		get { return needle ? needle.localPosition : Vector3.zero; }
	}

	private float AngleAt(float percent)
	{
		return Mathf.Lerp(minAngle, maxAngle, Mathf.Clamp01(percent));
	}

	private void UpdateNeedle()
	{
		if(!needle)
			return;
		if(!started)
		{
			needleStart = needle.localRotation;
			started = true;
		}
		needle.localRotation = needleStart * Quaternion.AngleAxis(AngleAt(GetPercentFromAbstractValue(_currentValue)), needleAxis);
	}
}
