// The lobby's player rows for the screen command: the lobby makes them as root objects, outside its screen.
using System.Text;
using UnityEngine;

public static partial class Scenes
{
    static void DescribeRows(StringBuilder sb)
    {
        foreach (GameObject row in Object.FindObjectsOfType<GameObject>())
            if (row.transform.parent == null && row.name.StartsWith("PlayerRow {"))
                foreach (TextMesh text in row.GetComponentsInChildren<TextMesh>())
                    sb.AppendLine("  row: " + text.text + " (" + System.Linq.Enumerable.First(row.GetComponentsInChildren<Renderer>(), r => !r.GetComponent<TextMesh>()).material.mainTexture?.name + ")");
    }
}
