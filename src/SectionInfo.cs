/*
 * Describes one track section: a kernel mesh, the ordered LoopData entries that pick that kernel's
 * loops, transitions, scale, offset and a material override. Loops resolve through GetKernel,
 * which uses a loop's own kernel override when one is set. Widths come from each loop's override
 * or from the kernel's section gaps, and Length sums those widths. Sections load from and save to
 * JSON, omitting default values, and compare by value.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SectionInfo : Nullable
{
	/// <summary>
	/// Editor foldout state, excluded from serialization.
	/// </summary>
	[System.NonSerialized]
	public bool copyFoldout, loopFoldout, scaleFoldout, offsetFolodut;

	public bool enabled = true;
	
	public Mesh kernelMesh;
	public string kernelMeshPath;

	public LoopData[] loops = new LoopData[0];

	public int LODLevel;

	public bool transitionPrevious;
	public bool transitionNext;
	public float transitionIn;
	public float transitionOut;

	public Vector3 scale = Vector3.one;
	public Vector3 offset;

	public Material materialOVR;
	public string materialOVRPath;

	float length;
	/// <summary>
	/// Computed on the first read and kept while non-zero, so later changes to loops or kernels are
	/// not reflected.
	/// </summary>
	public float Length {
		get {
			if(length == 0)
			{
				for(int i=0; i<loops.Length; i++)
				{
					length += GetSectionWidth(i);
				}
			}
			return length;
		}
	}

	float capLength;
	/// <summary>
	/// The same sum, leaving out the last loop.
	/// </summary>
	public float CapLength {
		get {
			if(capLength == 0)
			{
				for(int i=0; i<loops.Length-1; i++)
				{
					capLength += GetSectionWidth(i);
				}
			}
			return capLength;
		}
	}
	
	public SectionInfo(){}
	
	/// <summary>
	/// The array is new but holds the same LoopData objects, so editing a loop in one copy changes
	/// the other.
	/// </summary>
	public SectionInfo(SectionInfo info)
	{
		enabled = info.enabled;
		kernelMesh = info.kernelMesh;
		kernelMeshPath = info.kernelMeshPath;
		loops = new LoopData[info.loops.Length];
		for(int i=0; i<info.loops.Length; i++)
		{
			loops[i] = info.loops[i];
		}
		transitionPrevious = info.transitionPrevious;
		transitionNext = info.transitionNext;
		transitionIn = info.transitionIn;
		transitionOut = info.transitionOut;
		scale = info.scale;
		offset = info.offset;
		materialOVR = info.materialOVR;
		materialOVRPath = info.materialOVRPath;
	}
	
	public SectionInfo(JSONObject data)
	{
		data.GetField(ref enabled, "enabled");
		data.GetField(ref kernelMeshPath, "kernel");
		if(!string.IsNullOrEmpty(kernelMeshPath))
		{
			kernelMesh = TrackData.GetMesh(kernelMeshPath);
			if(!kernelMesh)
				Debug.LogWarning("couldn't load kernel " + kernelMeshPath);
		}
		if(data["loops"])
		{
			loops = new LoopData[data["loops"].list.Count];
			for(int i=0; i<data["loops"].list.Count; i++)
			{
				loops[i] = new LoopData(data["loops"].list[i]);
			}
		}
		data.GetField(ref transitionPrevious, "tp");
		data.GetField(ref transitionNext, "tn");
		data.GetField(ref transitionIn, "ti");
		data.GetField(ref transitionOut, "to");
		
		// When absent, offset and scale keep their defaults of zero and one, matching JSON(),
		// which omits them at those values.
		if(data["offset"])
		{
			offset = JSONTemplates.ToVector3(data["offset"]);
		}
		if(data["scale"])
		{
			scale = JSONTemplates.ToVector3(data["scale"]);
		}
		
		if(data["materialOVR"])
		{
			// The original path is kept before PathToResourcePath rewrites the JSON string in
			// place, so saving writes back the path as it was read.
			materialOVRPath = data["materialOVR"].str;
			if(TrackData.PathToResourcePath(ref data["materialOVR"].str))
			{
				materialOVR = Resources.Load(data["materialOVR"].str) as Material;
			}
		}
	}
	
	/// <summary>
	/// Returns the kernel loop named by loopPointer, or null when the index is past the end or when
	/// the kernel, its template or that loop is missing.
	/// </summary>
	public SLoop GetLoop(int index)
	{
		if(index < loops.Length)
		{
			TBKernel kernel = GetKernel(loops[index]);
			if(kernel != null && kernel.template != null && loops[index].loopPointer < kernel.loops.Count)
			{
				return kernel.loops[loops[index].loopPointer];
			}
			Debug.LogWarning("no template or kernel for loop " + index + " in " + LODLevel);
			return null;
		}
		return null;
	}

	/// <summary>
	/// A loop's kernel override replaces the section kernel, but only when the section has a kernel
	/// mesh and TrackData.me exists.
	/// </summary>
	public TBKernel GetKernel(LoopData loop = null)
	{
		if(!TrackData.me || !kernelMesh)
			return null;
		TBKernel kernel = TrackData.me.getKernel(kernelMesh);
		if(loop != null && loop.kernelMeshOVR)
		{
			kernel = TrackData.me.getKernel(loop.kernelMeshOVR);
		}
		return kernel;
	}

	/// <summary>
	/// A non-zero width override wins; otherwise the kernel's gap after that loop is used, so
	/// loopPointer 2 reads sectionGaps[2]. Out-of-range indices or a missing kernel give 0.
	/// </summary>
	public float GetSectionWidth(int index)
	{
		if(index < loops.Length)
		{
			if(loops[index].sectionWidthOVR != 0)
			{
				return loops[index].sectionWidthOVR;
			}
			else
			{
				TBKernel kernel = GetKernel(loops[index]);
				if(kernel != null && loops[index].loopPointer < kernel.loops.Count)
				{
					return kernel.sectionGaps[loops[index].loopPointer];
				}
			}
		}
		return 0;
	}
	
	public override bool Equals(System.Object obj)
	{
		// If parameter is null return false.
		if (obj == null)
		{
			return false;
		}
		
		// If parameter cannot be cast to SectionInfo return false.
		SectionInfo p = obj as SectionInfo;
		if ((object)p == null)
		{
			return false;
		}
		
		// Return true if the fields match:
		return isEqual(p);
	}
	
	public bool Equals(SectionInfo p)
	{
		// If parameter is null return false:
		if ((object)p == null)
		{
			return false;
		}
		
		// Return true if the fields match:
		return isEqual(p);
	}
	
	public override int GetHashCode()
	{
		return kernelMesh ? kernelMesh.GetHashCode() : 0;
	}
	
	private bool isEqual(SectionInfo info)
	{
		// loops is compared by array reference, not by contents; offset, enabled and LODLevel take
		// no part.
		return this.kernelMesh == info.kernelMesh &&
			this.loops == info.loops &&
				this.materialOVR == info.materialOVR &&
				this.scale == info.scale &&
				this.transitionIn == info.transitionIn &&
				this.transitionOut == info.transitionOut && 
				this.transitionPrevious == info.transitionPrevious &&
				this.transitionNext == info.transitionNext;
	}
		
		public override string ToString()
		{
			return JSON().ToString();
		}
		
		public JSONObject JSON()
		{
		// Writes an empty object when no kernel mesh is set, and leaves out fields that are at
		// their default values.
		return JSONObject.Create(delegate(JSONObject data) {
			if(kernelMesh)
			{
				data.AddField("enabled", enabled);
				data.AddField("kernel", kernelMeshPath);
				if(transitionPrevious)
					data.AddField("tp", transitionPrevious);
				if(transitionNext)
					data.AddField("tn", transitionNext);
				
				if(transitionIn != 0 )
					data.AddField("ti", transitionIn);
				
				if(transitionOut != 0 )
					data.AddField("to", transitionOut);
				
				if(offset != Vector3.zero)
					data.AddField("offset", JSONTemplates.FromVector3(offset));
				
				if(scale != Vector3.one)
					data.AddField("scale", JSONTemplates.FromVector3(scale));

				if(materialOVR)
				{
					if(string.IsNullOrEmpty(materialOVRPath) || materialOVRPath == null)
					{
						Debug.LogWarning("no path for existing material override");
					}
					else
					{
						data.AddField("materialOVR", materialOVRPath);
					}
				}
				if(loops.Length > 0)
				{
					data.AddField("loops", delegate(JSONObject loops) {
						foreach(LoopData loop in this.loops)
						{
							loops.Add(loop.JSON());
						}
					});
				}
			}
		});
		
	}
	
	/// <summary>
	/// Casting to object in the null checks avoids calling this operator recursively; two nulls
	/// compare equal.
	/// </summary>
	public static bool operator == (SectionInfo a, SectionInfo b)
	{
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(a, b))
		{
			return true;
		}
		
		// If one is null, but not both, return false.
		if (((object)a == null) || ((object)b == null))
		{
			return false;
		}
		
		// Return true if the fields match:
		return a.isEqual(b);
	}
	
	public static bool operator !=(SectionInfo a, SectionInfo b)
	{
		return !(a == b);
	}
}
