using UnityEngine;

public class ToggleDiscoveryTest : MonoBehaviour
{
	void Start ()
	{
		// We don't want to start discovery because we are going to connect to a server that doesn't do discovery.
		BMConnection.getInstance().DiscoveryEnabled = false;
	}
	
	void OnGUI ()
	{
		BMConnection conn = BMConnection.getInstance();
		bool isDiscoveryEnabled = conn.DiscoveryEnabled;
		GUILayout.Label("Discovery Enabled: " + isDiscoveryEnabled);
		if (GUILayout.Button("Toggle Discovery"))
		{
			conn.DiscoveryEnabled = !isDiscoveryEnabled;
		}
	}
}
