/*
 * Holds one section loop: the kernel loop index it uses, plus optional kernel and width overrides,
 * where a null mesh or zero width means no override. Loading resolves the kernel path through
 * TrackData.GetMesh.
 */
using System;																																						
using UnityEngine;

[System.Serializable]
public class LoopData
{
	public int loopPointer;
	public Mesh kernelMeshOVR;
	public string kernelMeshOVRPath;
	public float sectionWidthOVR;

	[System.NonSerialized]
	public bool ovrFoldout;

	public LoopData(){}

	public LoopData(JSONObject data)
	{
		data.GetField(ref loopPointer, "loop");
		data.GetField(ref kernelMeshOVRPath, "kernelOVR");
		if(!string.IsNullOrEmpty(kernelMeshOVRPath))
		{
			kernelMeshOVR = TrackData.GetMesh(kernelMeshOVRPath);
			if(!kernelMeshOVR)
				Debug.LogWarning("couldn't load kernel " + kernelMeshOVRPath);
		}

		data.GetField(ref sectionWidthOVR, "widthOVR");
	}

	public JSONObject JSON() {
		return JSONObject.Create(delegate(JSONObject info) {
			// Default values are left out, and the constructor reads them back as zero or null.
			if(loopPointer != 0)
				info.AddField("loop", loopPointer);
			if(kernelMeshOVR != null && TrackData.me) //ensure that this is in editor before parsing for animation reasons
				info.AddField("kernelOVR", kernelMeshOVRPath);
			if(sectionWidthOVR != 0)
				info.AddField("widthOVR", sectionWidthOVR);
		});
	}
}
