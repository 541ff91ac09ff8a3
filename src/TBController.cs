using UnityEngine;

public class TBController : MonoBehaviour {

	public Vector3 rotationSpeed = new Vector3();
	
	public bool isRunner = false;
	
	public Quaternion rotation = Quaternion.identity;
  
	public Quaternion rotationAngle = Quaternion.identity;

	public Vector2 mouseOffset = new Vector2();
	
	public bool isEnabled = true;
  
	public bool updateRotation = true;

	public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		Quaternion currentRotation = Quaternion.identity;
		Vector3	   currentRotationSpeed = Vector3.zero;
	
		if (stream.isWriting)
		{
			//IF MINE THEN WRITE MY DATA
			currentRotation = rotation;
			currentRotationSpeed = rotationSpeed;
		
			stream.Serialize(ref currentRotation);
			stream.Serialize(ref currentRotationSpeed);
	 	}
	 	else
	 	{
			stream.Serialize(ref currentRotation);
			stream.Serialize(ref currentRotationSpeed);
		
			//IF NOT MINE THEN READ FROM NETWORK AND USE IT
			rotation = currentRotation;
			rotationSpeed = currentRotationSpeed;
		}
	}
  
	// Another peer's controls, copied here by Network.Instantiate, steer its player's ball.
	void OnNetworkInstantiate(NetworkMessageInfo info)
	{
		if (!networkView.isMine)
			GameController.SetNetworkControls(this);
	}

	public static TBController Create()
	{
	  GameObject go = new GameObject();
	  
	  return go.AddComponent<TBController>();
	}  
};
