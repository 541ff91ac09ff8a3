/*
 * One sample of a recorded or animated attribute: str names the attribute, i is the element index
 * (a control point, a curve key), and one of the value fields carries the data. Save and Load
 * round-trip every field.
 */
using UnityEngine;

[System.Serializable]
public class DataStore
{
	public string str = string.Empty;
	public float n;
	public int i;
	public bool b;
	public Vector3 v3 = Vector3.zero;
	public Quaternion q = Quaternion.identity;

	public DataStore(){}

	public JSONObject Save()
	{
		JSONObject json = JSONObject.Create();
		json.AddField("str", str == null ? string.Empty : str);
		json.AddField("n", n);
		json.AddField("i", i);
		json.AddField("b", b);
		json.AddField("v3", JSONTemplates.FromVector3(v3));
		json.AddField("q", JSONTemplates.FromQuaternion(q));
		return json;
	}

	public void Load(JSONObject json)
	{
		if(json == null)
			return;
		if(json.HasField("str"))
			str = json.GetField("str").str;
		if(json.HasField("n"))
			n = json.GetField("n").n;
		if(json.HasField("i"))
			i = (int)json.GetField("i").n;
		if(json.HasField("b"))
			b = json.GetField("b").b;
		if(json.HasField("v3"))
			v3 = JSONTemplates.ToVector3(json.GetField("v3"));
		if(json.HasField("q"))
			q = JSONTemplates.ToQuaternion(json.GetField("q"));
	}
}
