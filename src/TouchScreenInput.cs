/*
 * DeviceInput subclass for touch screen input; it adds no members.
 */
using UnityEngine;

public class TouchScreenInput : DeviceInput {
}
