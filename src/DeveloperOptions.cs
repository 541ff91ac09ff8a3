/*
 * Scene-wide developer switches; LOG turns on extra debug logging.
 */
using UnityEngine;

public class DeveloperOptions : MonoBehaviour
{
	public static DeveloperOptions me;

	public bool LOG = false;

	void Awake()
	{
		me = this;
	}
}
