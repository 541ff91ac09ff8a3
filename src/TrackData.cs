/*
 * Scene singleton that gathers track types from its child objects and builds runtime lookups: a
 * kernel per mesh, every motif by path, and an empty prop queue per prop prefab. Init runs on
 * Awake in play mode and again from Reset, making the latest instance me. JSON writes the whole
 * set out, and Create rebuilds it as child objects before calling Reset. Static helpers build a
 * child path to a mesh and load a mesh back from a 'file path|child path' string under Resources.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TrackData : MonoBehaviour
{
	/// <summary>
	/// Splits the asset file path from the child path in mesh path strings.
	/// </summary>
	const char SEPARATOR = '|';

	public static TrackData me;
	
	public List<TrackType> types = new List<TrackType>();
	public string version;
	public Dictionary<string, Motif> allMotifs = new Dictionary<string, Motif>();
	
	public bool drawKernels = false;
	public TBKernel[] kernelSetup = new TBKernel[0];
	/// <summary>
	/// Init builds this from kernelSetup, keyed by each kernel's geom; a later kernel with the same
	/// mesh replaces an earlier one.
	/// </summary>
	private Dictionary<Mesh, TBKernel> kernels = new Dictionary<Mesh, TBKernel>();

	public Transform transitionContainer = null;
	public Transform LODContainer = null;
	
	/// <summary>
	/// Init clears this and gives each prop prefab found in any motif a new, empty queue.
	/// </summary>
	public Dictionary<GameObject, Queue<GameObject>> freeProps = new Dictionary<GameObject, Queue<GameObject>>();
	
	/// <summary>
	/// For an unknown mesh this returns null with a warning instead of throwing.
	/// </summary>
	public TBKernel getKernel(Mesh mesh)
	{
		if( !kernels.ContainsKey(mesh) )
		{
			Debug.LogWarning("Request for "+mesh+" kernel, but no kernel found");
			return null;
		}
		return kernels[mesh];
	}
	
	/// <summary>
	/// Picks a leaf from the root of types[type]. Init sorts types by name, so the index follows
	/// name order. Only an empty list is checked; any other out-of-range index throws.
	/// </summary>
	public Motif GetRandomLeaf(int type)
	{
		if(types.Count > 0)
		{
			return types[type].root.GetLeaf();
		}
		else
		{
			Debug.Log("NO TRACKS");
			return null;
		}
	}
	
	public Motif GetMotifByPath(string path)
	{
			// Throws KeyNotFoundException for a path that Init did not register.
			return allMotifs[path];
	}
	
	void Awake()
	{
		PlayerPrefs.HasKey(PlayerPrefsKeys.trackDataOverride);
		// In edit mode Init is skipped here, so the lookups stay empty until Reset is called.
		if(Application.isPlaying)
			Init();
	}
	
	public void Reset()
	{
		SComponent.ClearContainer();
		Init();
	}
	
	void Init()
	{
		// The most recently initialized instance becomes the singleton.
		me = this;
		
		types.Clear();
		
		foreach(Transform t in transform)
		{
			// Only active children whose TrackType has a root count as types. Other children named
			// Transitions or LODSets fill those containers if they are still unset.
			if(t.gameObject.activeSelf && t.GetComponent<TrackType>() && t.GetComponent<TrackType>().root)
			{	
				types.Add(t.GetComponent<TrackType>());
			}
			else if( transitionContainer == null && t.name == "Transitions" )
				transitionContainer = t;
			else if( LODContainer == null && t.name == "LODSets" )
				LODContainer = t;
		}
		
		// Sorting by name fixes the index order that GetRandomLeaf relies on, regardless of child
		// order.
		types.Sort( delegate (TrackType a, TrackType b) { return a.name.CompareTo(b.name); } );
		
		foreach(TrackType tt in types)
		{
			if(tt.root)
			{
				tt.root.Reset(true);
			}
		}
		
		// A first pass resets every kernel before the second pass sets any up and maps it by geom.
		foreach( TBKernel kernel in kernelSetup )
		{
			kernel.Reset();
		}
		
		foreach( TBKernel kernel in kernelSetup )
		{
			if( kernel == null )
				Debug.LogError ("kernel == null! (THING!!!!!!!!!!)");
			kernel.SetUp(SComponent.ShouldUseObjects);
			kernels[kernel.geom] = kernel;
		}
		
		allMotifs.Clear();

		foreach( TrackType t in types )
			if (t.root)
			t.root.SetUpPaths(allMotifs);
		
		// Without includeInactive, GetComponentsInChildren returns only active objects, so motifs
		// under inactive children are not reset here.
		foreach( Motif m in GetComponentsInChildren<Motif>() )
			m.Reset();
			
		freeProps.Clear();
		foreach( TrackType tt in types )
		{
			// Walks every motif of every type. A prefab used by several props gets a single queue,
			// because later assignments to the same key replace earlier ones.
			tt.root.DoTreeRecur(delegate(Motif current)
			{
				foreach( PropData pd in current.props )
				{
					freeProps[pd.prefab] = new Queue<GameObject>();
				}
			});
		}
	}
	
	/// <summary>
	/// Writes the name, version, draw flag, kernels, types and the Motifs directly under the
	/// transitions container; LOD sets are not written.
	/// </summary>
	public JSONObject JSON()
	{
		return JSONObject.Create(delegate(JSONObject root)
		{
			root.AddField("name", name);

			root.AddField("version", version);
			root.AddField("draw", drawKernels);

			root.AddField("kernels",delegate(JSONObject kernels)
			{
				foreach( TBKernel kernel in kernelSetup)
				{
					kernels.Add(kernel.JSON() );
				}
			});

			root.AddField("types",delegate(JSONObject types)
			{
				foreach(TrackType t in this.types)
				{
					types.Add(t.JSON() );
				}
			});
			root.AddField("transitions", delegate(JSONObject transitions)
			{
				if(transitionContainer)
				foreach(Transform t in transitionContainer)
				{
					if(t.GetComponent<Motif>())
						transitions.Add(t.GetComponent<Motif>().JSON());
				}
			});
		});
	}

	/// <summary>
	/// Rebuilds a TrackData from JSON on a new GameObject. Kernels go straight into kernelSetup,
	/// and types and transitions become child objects. Reset then runs Init, which collects the
	/// types from those children.
	/// </summary>
	public static TrackData Create(JSONObject data)
	{
		GameObject go = new GameObject();
		TrackData td = go.AddComponent<TrackData>();
		if( data["name"] ) go.name = data["name"].str;

		data.GetField(ref td.version,"version");

		data.GetField(ref td.drawKernels,"draw");

		List<TBKernel> kernels = new List<TBKernel>();
		if( data["kernels"] )
		{
			foreach(JSONObject json in data["kernels"].list)
			{
				kernels.Add(new TBKernel(json));
			}
		}
		td.kernelSetup = kernels.ToArray();

		data.GetField("types", delegate(JSONObject obj) {
			foreach( JSONObject typej in obj.list )
			{
				TrackType.Create(typej,go.transform);
			}
		});


		// The container is created up front, so Init finds it already set and the transition
		// motifs have a parent.
		GameObject transGO = new GameObject("Transitions");
		transGO.transform.parent = go.transform;
		td.transitionContainer = transGO.transform;

		data.GetField("transitions", delegate(JSONObject obj) {
			foreach( JSONObject transj in obj.list )
			{
				Motif.Create(transj,td.transitionContainer);
			}
		});
		
		td.Reset();

		return td;
		
		
	}

	#region utilities
	/// <summary>
	/// Depth-first search for the first object whose MeshFilter uses mesh. The result is a leading
	/// separator followed by child names, each ending in '/'. Example: a mesh on child Body/Wheel
	/// gives '|Body/Wheel/', a mesh on obj itself gives '|', and no match gives null.
	/// </summary>
	public static string GetMeshPath(GameObject obj, Mesh mesh, string path = null)
	{
		if(path == null)
			path = SEPARATOR+string.Empty;

		if( obj.GetComponent<MeshFilter>() && obj.GetComponent<MeshFilter>().sharedMesh == mesh )
		{
			return path;
		}
		foreach(Transform t in obj.transform)
		{
			string ret = GetMeshPath( t.gameObject, mesh, path+t.name+"/" );
			if( ret != null )
				return ret;
		}
		return null;
	}

	/// <summary>
	/// Strips the extension and everything up to and including the Resources folder, giving a path
	/// for Resources.Load. Example: 'Assets/Resources/Tracks/Road.prefab' becomes 'Tracks/Road'.
	/// With no Resources folder it returns false, with the extension already removed from path.
	/// </summary>
	public static bool PathToResourcePath(ref string path)
	{
		if( string.IsNullOrEmpty(path) )
		{
			return false;
		}
		int i = path.LastIndexOf('.');
		if( i >= 0 )
			path = path.Substring(0,i);
		string[] parts = path.Split('/');
		i = System.Array.IndexOf<string>(parts,"Resources");
		if( i >= 0 )
		{
			path = string.Empty;
			i++;
			bool first = true;
			for( ; i < parts.Length ; i++ )
			{
				if( !first ) path += "/";
				path += parts[i];
				first = false;
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	public static Mesh GetMesh(string path)
	{
		// Expects exactly one separator, such as
		// 'Assets/Resources/Tracks/Road.prefab|Body/Wheel/'.
		string[] pairs = path.Split(SEPARATOR);
		if( pairs.Length == 2 )
		{
			if( PathToResourcePath(ref pairs[0]) )
			{
				GameObject gobj = Resources.Load(pairs[0]) as GameObject;
				if( gobj )
				{
					string[] paths = pairs[1].Split('/');
					// Each segment descends into the first child with that name. A segment with no
					// match, such as the empty one after a trailing '/', leaves gobj where it is.
					foreach( string subpath in paths )
					{
						foreach(Transform t in gobj.transform)
						{
							if(t.name == subpath)
							{
								gobj = t.gameObject;
								break;
							}
						}
					}

					// Returns the mesh of the object reached, or null if that object has no
					// MeshFilter.
					if( gobj.GetComponent<MeshFilter>() )
						return gobj.GetComponent<MeshFilter>().sharedMesh;
				}
				else
				{
					Debug.LogWarning("Can't load mesh "+pairs[0]+", resource not found :(");
				}
			}
			else
			{
				Debug.LogWarning("Can't load mesh "+path+", not in resources :(");
				
			}
		}
		else
		{
			Debug.LogWarning("Can't load mesh "+path+", path malformed");
		}
		return null;
	}
	#endregion
}
