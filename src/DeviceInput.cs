using UnityEngine;
using TDx.TDxInput;

/**
* DeviceInput is the base of various device wrapper classes.
*/
public abstract class DeviceInput : MonoBehaviour{

}
