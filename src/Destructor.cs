/*
 * When the garbage collector finalizes an instance, it logs the instance's runtime type name.
 */
using UnityEngine;

public class Destructor {
	~Destructor() {
		Debug.Log("destroyed " + GetType() );
	}
}
