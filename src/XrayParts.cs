/*
 * The see-through renderers of an object (by default all renderers of its children, not its own),
 * shown only while the x-ray power is on.
 */
using UnityEngine;
using System.Collections.Generic;

public class XrayParts : MonoBehaviour
{
	public Renderer[] parts;

	void Awake()
	{
		if (parts == null || parts.Length == 0)
		{
			List<Renderer> children = new List<Renderer>();
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				if (r.transform != transform)
					children.Add(r);
			parts = children.ToArray();
		}
		SetXrayPartsEnabled(Powerup.powerupActive);
	}

	public void SetXrayPartsEnabled(bool on)
	{
		foreach (Renderer r in parts)
			if (r)
				r.enabled = on;
	}
}
