/*
 * Holds one track type's motif tree root, plus lists of front caps, end caps and spouts, and
 * converts them to and from JSON. JSON writes the name, each non-empty list and the root if it is
 * set. Create reverses this by making a child object under parent and creating each Motif beneath
 * it, passing the new TrackType to each one.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackType : MonoBehaviour {
	public Motif root;
	public Motif[] frontCaps = new Motif[0];
	public Motif[] endCaps = new Motif[0];
	public Motif[] spouts = new Motif[0];
	
	public Texture switchIcon = null;
	
	public JSONObject JSON()
	{
		return JSONObject.Create(delegate(JSONObject trackType)
		{
			trackType.AddField("name", name);

			// Empty lists are left out of the JSON, and Create leaves missing lists as the empty
			// arrays from the field initializers.
			if( frontCaps.Length > 0 )
			{
				trackType.AddField("frontCaps", delegate(JSONObject self)
				{
					foreach( Motif m in frontCaps )
					{
						self.Add(m.JSON());
					}
				});
			}
			if( endCaps.Length > 0 )
			{
				trackType.AddField("endCaps", delegate(JSONObject self)
				{
					foreach( Motif m in endCaps )
					{
						self.Add(m.JSON());
					}
				});
			}
			if( spouts.Length > 0 )
			{
				trackType.AddField("spouts", delegate(JSONObject self)
				{
					foreach( Motif m in spouts )
					{
						self.Add(m.JSON());
					}
				});
			}
			if( root != null )
				trackType.AddField("root", root.JSON() );
		});
		
	}

	public static TrackType Create(JSONObject data, Transform parent = null)
	{
		GameObject go = new GameObject();
		go.transform.parent = parent;
		if( data["name"] ) go.name = data["name"].str;

		TrackType tt = go.AddComponent<TrackType>();
		if( data["frontCaps"] ) tt.frontCaps = CreateMotifList(data["frontCaps"],tt,go.transform);
		if( data["endCaps"] ) tt.endCaps = CreateMotifList(data["endCaps"],tt,go.transform);
		if( data["spouts"] ) tt.spouts = CreateMotifList(data["spouts"],tt,go.transform);
		if( data["root"] ) tt.root = Motif.Create(data["root"],go.transform, tt);

		return tt;
	}

	/// <summary>
	/// Motifs are created in JSON order, so array order is preserved through a write and read.
	/// </summary>
	public static Motif[] CreateMotifList(JSONObject obj, TrackType type, Transform parent)
	{
		List<Motif> r = new List<Motif>();
		foreach ( JSONObject json in obj.list )
		{
			Motif m = Motif.Create(json,parent, type);
			r.Add(m);
		}
		return r.ToArray();
	}
}
