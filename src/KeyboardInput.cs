/*
 * DeviceInput subclass for keyboard input; it adds no members.
 */
using UnityEngine;

public class KeyboardInput : DeviceInput {
}
