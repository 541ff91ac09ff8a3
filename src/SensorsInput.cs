/*
 * DeviceInput subclass for sensor input; it adds no members.
 */
using UnityEngine;

public class SensorsInput : DeviceInput {
	
}
