using UnityEngine;

/**
* This class is basically an empty hook for demonstration.
*/
public class ControlledObject : MonoBehaviour{
    public virtual void Start(){
    }
    public virtual void Update(){
    }
}
