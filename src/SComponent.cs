/*
 * A scene-graph node that holds a pose. It either mirrors a Unity Transform or stores local
 * position, rotation and scale itself and derives world values from its parent chain. Derived
 * values are cached lazily, and every setter clears this node's caches and, recursively, all
 * descendants' caches, because their world values depend on it. SetUp gives each node an id and
 * can create a GameObject for it, placed under its parent's transform or a shared container.
 * ParentTo and UnParent keep the children list and the Unity hierarchy in step. ClearState resets
 * a node to its constructed defaults so it can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

public class SComponent
{ 
	/// <summary>
	/// Shared by every SComponent subclass and increased by every SetUp overload. ClearState does
	/// not reset it.
	/// </summary>
	public static int NEXT_UNIQUE_ID = 0;
	/// <summary>
	/// True only when running inside the Unity editor.
	/// </summary>
	public static bool ShouldUseObjects
	{
		get { return Application.isEditor; }
	}
	
	public int UNIQUE_ID;
	public int num;
	public static bool MakeObjectsAlways;
	public static bool NeverMakeObjects;
	private bool _makeObjectsForChildren;
	/// <summary>
	/// While the node has a parent, the getter returns the parent's value, so the root of the chain
	/// decides for the whole subtree. A value set on a parented node is stored but only takes
	/// effect once it is unparented.
	/// </summary>
	public bool makeObjectsForChildren
	{
		get
		{
			if (_parent != null)
			{
				return _parent.makeObjectsForChildren;
			}
			return _makeObjectsForChildren;
		}
		set { _makeObjectsForChildren = value; }
	}
	public SComponent copyMate;
	public SRenderer sRenderer;

	private static GameObject _MiscContainer;
	/// <summary>
	/// Looks for an existing container by name before creating one, so a container already in the
	/// scene is reused. The test uses Unity's overloaded bool, so a destroyed container counts as
	/// missing.
	/// </summary>
	public static GameObject MiscContainer
	{
		get { 
			if (!_MiscContainer)
			{
				_MiscContainer = GameObject.Find("SComponent Container");
				if (!_MiscContainer)
				{
					_MiscContainer = new GameObject("SComponent Container");
				}
			}
			return _MiscContainer; 
		}
	}
	
	public static void ClearContainer()
	{
		if (MiscContainer)
		{
			// Destroy is deferred and only allowed in play mode; edit mode needs DestroyImmediate.
			if (Application.isPlaying)
			{
				GameObject.Destroy(_MiscContainer);
			}
			else
			{
				GameObject.DestroyImmediate(_MiscContainer);
			}
		}
		_MiscContainer = null;
	}
	
	public virtual string title
	{
		get { return "SComponent -- "+UNIQUE_ID; }
	}

	internal SComponent _parent;
	public SComponent parent
	{
		get { return _parent; }
	}

	protected internal bool hasTransform;
	protected internal Transform transform;
	private List<SComponent> children = new List<SComponent>();

	/// <summary>
	/// With a transform this counts Unity child transforms, which may include objects that are not
	/// SComponents. Without one it counts the children list.
	/// </summary>
	public int numChildren
	{
		get
		{
			if (hasTransform)
			{
				return transform.childCount;
			}
			return children.Count;
		}
	}

	public GameObject gameObject
	{
		get { return (transform) ? transform.gameObject : null; }
	}

	private Vector3 _localPosition;
	public Vector3 localPosition
	{
		get
		{
			if (hasTransform)
			{
				return transform.localPosition;
			}
			return _localPosition;
		}
		set
		{
			// This node's world position and every descendant's world pose depend on this value,
			// so those caches are cleared before it changes.
			positionCacheClean = false;
			InvalidateChildren();
			if (hasTransform)
			{
				transform.localPosition = value;
			} else {
				_localPosition = value;
			}
		}
	}

	private bool positionCacheClean = false;
	private Vector3 positionCache;
	public Vector3 position
	{
		get
		{
			if (hasTransform)
			{
				return transform.position;
			}
			// World position is the parent's world TRS applied to the local position, and it
			// recurses up the chain using each ancestor's cache. Example: parent at (10,0,0), no
			// rotation, scale 2, local (1,0,0) gives (12,0,0).
			if (!positionCacheClean)
			{
				if (parent != null)
				{
					positionCache = Matrix4x4.TRS(parent.position, parent.rotation, parent.lossyScale).MultiplyPoint3x4(_localPosition);
				}
				else
				{
					positionCache = localPosition;
				}
				positionCacheClean = true;
			}
			return positionCache;
		}
		set
		{
			positionCacheClean = false;
			InvalidateChildren();
			if (hasTransform)
			{
				transform.position = value;
				_localPosition = transform.localPosition;
			}
			else if (parent != null)
			{
				// Inverse of the getter's mapping, so reading position back returns value as long
				// as the parent's scale is not zero on any axis.
				_localPosition = Matrix4x4.TRS(parent.position, parent.rotation, parent.lossyScale).inverse.MultiplyPoint3x4(value);
			}
			else
			{
				_localPosition = value;
			}
		}
	}

	private Quaternion _localRotation = Quaternion.identity;
	public Quaternion localRotation
	{
		get
		{
			if (hasTransform)
			{
				return transform.localRotation;
			}
			return _localRotation;
		}
		set
		{
			// right, up and forward are all derived from rotation, so their caches are cleared
			// together with it.
			upCacheClean = rightCacheClean = forwardCacheClean = rotationCacheClean = false;
			InvalidateChildren();
			if (hasTransform)
			{
				transform.localRotation = value;
			} else {
				_localRotation = value;
			}
		}
	}

	private bool rotationCacheClean = false;
	private Quaternion rotationCache;
	public Quaternion rotation
	{
		get
		{
			if (hasTransform)
			{
				return transform.rotation;
			}
			if (!rotationCacheClean)
			{
				if (parent != null)
				{
					// The parent's world rotation is applied after the local rotation, matching
					// how Unity composes transforms.
					rotationCache = parent.rotation*_localRotation;
				}
				else
				{
					rotationCache = _localRotation;
				}
				rotationCacheClean = true;
			}
			return rotationCache;
		}
		set
		{
			upCacheClean = rightCacheClean = forwardCacheClean = rotationCacheClean = false;
			InvalidateChildren();
			if (hasTransform)
			{
				transform.rotation = value;
			}
			else if (parent != null)
			{
				_localRotation = Quaternion.Inverse(parent.rotation)*value;
			}
			else
			{
				_localRotation = value;
			}
		}
	}

	private Vector3 _localScale = Vector3.one;
	public Vector3 localScale
	{
		get
		{
			if (hasTransform)
			{
				return transform.localScale;
			}
			return _localScale;
		}
		set
		{
			scaleCacheClean = false;
			InvalidateChildren();
			if (hasTransform)
			{
				transform.localScale = value;
			} else {
				_localScale = value;
			}
		}
	}

	private bool scaleCacheClean = false;
	private Vector3 scaleCache;
	public Vector3 lossyScale
	{
		get
		{
			if (hasTransform)
			{
				// The transform path also writes scaleCache, but it never sets the clean flag.
				scaleCache = transform.lossyScale;
			}
			else if (!scaleCacheClean)
			{
				if (parent != null)
				{
					// A Scale matrix applied to a point multiplies component by component, so this
					// is the product of the parent's lossy scale and the local scale, ignoring
					// rotation. Example: parent (2,2,2) and local (1,3,1) give (2,6,2).
					scaleCache = Matrix4x4.Scale(parent.lossyScale).MultiplyPoint3x4(_localScale);
				}
				else
				{
					scaleCache = _localScale;
				}
				scaleCacheClean = true;
			}
			return scaleCache;
		}
	}

    private bool rightCacheClean = false;
    private Vector3 rightCache;
	public Vector3 right
	{
		get 
		{ 
			if (hasTransform)
			{
				return transform.right;
			}
			if (!rightCacheClean)
			{
				// Rotates the unit axis by the world rotation; up and forward below work the same
				// way.
				rightCache = rotation*Vector3.right;
				rightCacheClean = true;
			}
			return rightCache; 
		}
	}

    private bool upCacheClean = false;
    private Vector3 upCache;
	public Vector3 up
	{
		get 
		{ 
			if (hasTransform)
			{
				return transform.up;
			}
			if (!upCacheClean)
			{
				upCache = rotation*Vector3.up;
				upCacheClean = true;
			}
			return upCache; 
		}
	}

    private bool forwardCacheClean = false;
    private Vector3 forwardCache;
	public Vector3 forward
	{
		get 
		{ 
			if (hasTransform)
			{
				return transform.forward;
			}
			if (!forwardCacheClean)
			{
				forwardCache = rotation*Vector3.forward;
				forwardCacheClean = true;
			}
			return forwardCache; 
		}
	}

	public virtual void SetUp(bool withObject = false, bool makeObjectsForChildren = false)
	{
		// Ids count up across all components, so copies and pooled nodes get new ids.
		UNIQUE_ID = NEXT_UNIQUE_ID++;
		this.makeObjectsForChildren = makeObjectsForChildren;
		if (withObject || MakeObjectsAlways)
		{
			AddObject();
		}
	}

	public virtual void SetUp(Transform trans, bool makeObjectsForChildren = false)
	{
		UNIQUE_ID = NEXT_UNIQUE_ID++;
		this.makeObjectsForChildren = makeObjectsForChildren;
		AttachObject(trans);
	}

	public virtual void SetUp(Vector3 position, bool withObject = false, bool makeObjectsForChildren = false)
	{
		// Base setup runs first so the id exists and any GameObject is already created before the
		// position is written through to it.
		SetUp(withObject, makeObjectsForChildren);
		this.position = position;
	}

	public virtual void SetUp(SComponent orig, bool withObject = false)
	{
		SetUp(withObject, orig.makeObjectsForChildren);
		// Links the original to its copy so later code can map original references, such as
		// neighbouring vertices, to the new objects.
		orig.copyMate = this;
		localPosition = orig.localPosition;
		localRotation = orig.localRotation;
		localScale    = orig.localScale;
		num = orig.num;
	}

	/**
	 * Attaches an actual transform to this guy
	 */
	public void AttachObject(Transform t, bool setPosition = false)
	{
		transform = t;
		// With setPosition, the node's current pose is pushed into the transform before it is
		// adopted; without it, the node adopts the transform's existing pose.
		if (setPosition)
		{
			if (parent != null)
			{
				transform.parent = parent.transform;
				if (!parent.hasTransform)
				{
					// The parent has no transform, so the Unity transform ends up at the root and
					// its local scale must hold the full world scale.
					transform.localScale = lossyScale;
				}
			}
			else
			{
				transform.localScale = _localScale;
			}
			transform.position = position;
			transform.rotation = rotation;
		}
		hasTransform = true;
		// Copied after hasTransform is set so the stored local fields still match if the transform
		// is later detached.
		_localPosition = t.localPosition;
		_localScale    = t.localScale;
		_localRotation = t.localRotation;
	}

	/**
	 * Detached this component's transform from the hierarchy. It should not be used by ANYONE.
	 */
	public Transform DetachTransform(bool setPosition = true)
	{
		if (hasTransform)
		{
			Transform ret = transform;
			if (setPosition)
			{
				// A node with no SComponent parent that sits under an SMeshBehavior object is
				// parented to that mesh without moving, so the local values copied below stay
				// relative to the same parent.
				if (_parent == null && transform.parent && transform.parent.GetComponent<SMeshBehavior>())
				{
					ParentTo(transform.parent.GetComponent<SMeshBehavior>().sMesh, false);
				}
				_localPosition = transform.localPosition;
				_localScale = transform.localScale;
				_localRotation = transform.localRotation;
				// From here on the getters read the stored fields instead of the transform, so
				// every cache is cleared and rebuilt from them.
				Invalidate();
			}
			hasTransform = false;
			transform = null;
			return ret;
		}
		return null;
	}

	public void ParentTo(SComponent parent, bool setPosition = true)
	{
		if (parent != _parent) 
		{
			if (parent == null)
			{
				UnParent(setPosition);
			} else {
				if (_parent != null)
				{
					_parent.children.Remove(this);
				}
				if (setPosition)
				{
					// When both have transforms, assigning the Unity parent keeps the world pose.
					// Otherwise the world pose is captured, the parent is swapped, and the world
					// values are written back so the locals are recomputed against the new parent.
					if (parent.transform && transform)
					{
						transform.parent = parent.transform;
						_parent = parent;
					} else {
						Vector3    tPosition = position;
						Quaternion tRotation = rotation;
						Vector3    tScale    = lossyScale;
						_parent = parent;
						position = tPosition;
						rotation = tRotation;
						// Scale is divided component by component by the new parent's lossy scale,
						// the inverse of the lossyScale getter.
						localScale = Matrix4x4.Scale(parent.lossyScale).inverse.MultiplyPoint3x4(tScale);
					}
				} else {
					_parent = parent;
					Invalidate();
					if (_parent.transform && transform)
					{
						// Unity's parent assignment keeps the world pose and changes the local
						// values, so the locals are saved first and reapplied to keep setPosition
						// false meaning "keep local pose".
						Vector3    tPosition = localPosition;
						Quaternion tRotation = localRotation;
						Vector3    tScale    = localScale;
						transform.parent = _parent.transform;
						localPosition = tPosition;
						localRotation = tRotation;
						localScale    = tScale;
					}
				}
				_parent.children.Add(this);
			}
		}
	}

	public void UnParent(bool setPosition = true)
	{
		if (setPosition)
		{
			// With no parent the world values become the local values, so the node does not move
			// in the world.
			_localPosition = position;
			_localRotation = rotation;
			_localScale    = lossyScale;
		}
		if (_parent != null)
		{
			_parent.children.Remove(this);
			_parent = null;
		}
		if (hasTransform)
		{
			transform.parent = null;
		} else {
			Invalidate();
		}
	}

	/// <summary>
	/// Clears every cached value on this node and, through InvalidateChildren, on the whole
	/// subtree.
	/// </summary>
	internal void Invalidate()
	{
	    positionCacheClean = false;

        upCacheClean = rightCacheClean = forwardCacheClean = rotationCacheClean = false;
		
		scaleCacheClean = false;
	
		InvalidateChildren();
	}

	internal void InvalidateChildren()
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Invalidate();
		}
	}

	/**
	 * Overriden by many subclasses but SHOULD NOT be overriden by behaviors
	 */
	public virtual void AddObject()
	{
		if (!NeverMakeObjects)
		{
			if (hasTransform)
			{
				// Only warns; a new GameObject is still created and attached in place of the old
				// transform.
				Debug.LogWarning("AddObject called when I already have an object");
			}
			GameObject go = new GameObject();
			AttachObject(go.transform);
			go.name = title;
			if (parent != null)
			{
				// If the parent has no transform this is null, which leaves the object at the
				// scene root.
				go.transform.parent = parent.transform;
			}
			else
			{
				go.transform.parent = MiscContainer.transform;
			}
		}
	}

	/**
	 * NEVER CALL THIS EXTERNALLY!
	 */
	internal virtual void Destroy()
	{
		// Only drops the transform flag and copy link; the GameObject itself is not destroyed
		// here.
		hasTransform = false;
		copyMate = null;
	}

	/**
	 * Used by poolers
	 */
	internal void ClearState()
	{
		// Puts every field back to its constructed default so a pooled node behaves like a new one
		// before SetUp runs again.
		UNIQUE_ID = 0;
		num = 0;
		
		copyMate = null;
		sRenderer = null;

		_parent = null;
		hasTransform = false;
		transform = null;

		children.Clear();

		_localPosition = Vector3.zero;
		positionCacheClean = false;

		_localRotation = Quaternion.identity;
		rotationCacheClean = false;

		_localScale = Vector3.one;
		scaleCacheClean = false;

        rightCacheClean = false;
		forwardCacheClean = false;
		upCacheClean = false;
	}


}
