/*
 * Describes one placeable item and spawns its prefab through Unity networking at the world origin,
 * keeping the prefab's name and the spawned transform.
 */
using UnityEngine;

[System.Serializable]
public class Drop  {

    public GameObject prefab;
    public DROP_TYPE dropType;
    public Texture icon, iconOff;
    public Transform trans;
    public float cost = 1;
    public string name = "undefined";

    /// <summary>
    /// Create this instance.
    /// </summary>
    public Transform Create()
    {
        name = prefab.name;

        trans = ((GameObject)Network.Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity, 0)).transform;

        return trans;
    }
}
