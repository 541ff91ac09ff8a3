/*
 * DeviceInput subclass for Moga controllers; it adds no members.
 */
using UnityEngine;

public class MogaInput : DeviceInput {
	
}
