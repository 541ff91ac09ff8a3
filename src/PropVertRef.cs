/*
 * Points at one vertex for a prop: its order within its loop, and the loop's index at the motif's
 * level shifted down by levelOffset, in the same form that PropData.AddLoop compares.
 */
using UnityEngine;

[System.Serializable]
public class PropVertRef
{
	public int loopIndex;
	public int vertIndex;
	public Vector3 origPosition;
	
	public PropVertRef(SVertex vert, Motif motif, int levelOffset = 0, bool useLong = false)
	{
		this.vertIndex = vert.loopOrder;

		int level = -1;
		for(int i=0; i<vert.loop.indices.Count; i++)
		{
			if(vert.loop.indices[i].motif == motif)
			{
				level = i;
				break;
			}
		}

		if(level < 0)
		{
			Debug.LogError("can't find motif in list");
		}

		// For example, a motif found at 3 with offset 1 gives 2; a missing motif leaves -1, which
		// is clamped to 0.
		level -= levelOffset;
		if(level < 0)
			level = 0;

		if(level >= vert.loop.indices.Count)
			level = vert.loop.indices.Count - 1;

		if(useLong)
		{
			loopIndex = vert.loop.indices[level].longIndex;
		}
		else
		{
			loopIndex = vert.loop.indices[level].repeatIndex;
		}

		origPosition = vert.position;
		
	}

	public PropVertRef(JSONObject data)
	{
		data.GetField(ref loopIndex, "loopIndex");
		data.GetField(ref vertIndex, "vertIndex");
		data.GetField("origPosition", (JSONObject obj) => {
			origPosition = JSONTemplates.ToVector3(obj);
		});
	}

	public JSONObject JSON()
	{
		JSONObject data = JSONObject.Create();

		data.AddField("loopIndex", loopIndex);
		data.AddField("vertIndex", vertIndex);
		data.AddField("origPosition", JSONTemplates.FromVector3(origPosition));

		return data;
	}
}
