/*
 * DeviceInput subclass for GUI input; it adds no members.
 */
using UnityEngine;

public class GUIInput : DeviceInput {
	
}
