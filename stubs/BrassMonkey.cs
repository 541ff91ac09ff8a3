// Stand-in for the Brass Monkey phone-controller SDK (namespaces BrassMonkey, BrassMonkey.Devices,
// BrassMonkey.IO and the global BMConnection). Its controller server is not rebuilt and no phone ever
// connects: there is no controller device and no event is raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrassMonkey
{
	public enum BMCapability { GYRO, ORIENTATION }

	public enum BMStatusEvent { PRIMARY_SWAPPED, PAUSED, RESUMED }

	public enum ControlMode { MENU, CONTROL, TEXT }

	// Button states a phone sends with a button message.
	public static class BMButtonStates
	{
		public const string DOWN_STATE = "down";
		public const string UP_STATE = "up";
	}

	// Navigation strings a phone sends in menu mode (onNavigationString).
	public static class SelectDirection
	{
		public const string ACTIVATE = "ACTIVATE";
		public const string RIGHT = "RIGHT";
		public const string LEFT = "LEFT";
		public const string UP = "UP";
		public const string DOWN = "DOWN";
	}

	public static class SettingsManager
	{
		// There is no controller server here to ask for a version.
		public static void SetRequiredVersion(Version version)
		{
		}
	}

	public class BMDevice
	{
		readonly Dictionary<int, BrassMonkey.IO.MessageChannel> channels = new Dictionary<int, BrassMonkey.IO.MessageChannel>();
		internal readonly HashSet<BMCapability> capabilities = new HashSet<BMCapability>();

		public bool GyroEnabled { get; internal set; }
		public bool OrientationEnabled { get; internal set; }

		public BrassMonkey.IO.MessageChannel GetChannel(int id)
		{
			BrassMonkey.IO.MessageChannel channel;
			if (!channels.TryGetValue(id, out channel))
			{
				channel = new BrassMonkey.IO.MessageChannel();
				channels[id] = channel;
			}
			return channel;
		}
	}

	// One element of a phone's control layout.
	public class BMDisplayObject
	{
		public Texture2D UpImage;
		public string text = string.Empty;
		public bool hidden;
		public float deadZone;
		public bool useCustomDpadImages;
		public float width;
		public float height;
	}

	// A phone's control layout; its display objects are made when first asked for.
	public class BMControlLayout
	{
		readonly Dictionary<string, BMDisplayObject> objects = new Dictionary<string, BMDisplayObject>();

		public BMDisplayObject GetDisplayObject(string name)
		{
			BMDisplayObject o;
			if (!objects.TryGetValue(name, out o))
			{
				o = new BMDisplayObject();
				objects[name] = o;
			}
			return o;
		}
	}

	public delegate void DeviceLayoutCreatedHandler(BMDevice device, BMControlLayout layout);

	public class BMControlScheme
	{
		static BMControlScheme instance;
		readonly Dictionary<BMDevice, BMControlLayout> layouts = new Dictionary<BMDevice, BMControlLayout>();

		public static BMControlScheme Instance
		{
			get
			{
				if (instance == null) instance = new BMControlScheme();
				return instance;
			}
		}

		public event DeviceLayoutCreatedHandler OnDeviceLayoutCreated;

		public BMControlLayout GetLayoutForDevice(BMDevice device)
		{
			BMControlLayout layout;
			return device != null && layouts.TryGetValue(device, out layout) ? layout : null;
		}

		public bool HasLayoutForDevice(BMDevice device)
		{
			return device != null && layouts.ContainsKey(device);
		}
	}
}

namespace BrassMonkey.IO
{
	// The link a phone came over; passed through to the game's handlers.
	public interface INetConnection
	{
	}

	public enum ConnectionState { FORCE_DISCONNECTED, CONNECTING, INITIALIZED, CONNECTED, DISCONNECTED }

	public class MessageChannel
	{
		// The phone whose message is being handled (no messages come here: null).
		public static BrassMonkey.BMDevice CurrentDevice { get; }

		public bool ThreadSafe { set { } }
	}

	public class MessageHandler
	{
		public object Client { set { } }

		public void Call(BrassMonkey.BMDevice device, string method, object[] args)
		{
			if (BMConnection.getInstance().showLog) Debug.Log("[BrassMonkey] call on phone: " + method);
		}
	}
}

namespace BrassMonkey.Devices
{
	public enum TouchPhase { BEGAN, MOVED, CANCELLED, MISSED, ENDED }

	public struct TouchState
	{
		public int touchID;
		public TouchPhase phase;
		// x and y in 0..1, y measured from the top of the phone's screen.
		public Vector2 NormalisedPosition;
	}

	public class TouchSet
	{
		public TouchState[] Touches;
	}

	public class TouchChangedEventArgs : EventArgs
	{
		public TouchSet TouchSet;
	}

	public struct DPadState
	{
		public float horizontal;
		public float vertical;
	}

	public class AbstractDevice : BrassMonkey.BMDevice
	{
		readonly BrassMonkey.IO.MessageHandler messageHandler = new BrassMonkey.IO.MessageHandler();

		public BrassMonkey.IO.MessageHandler MessageHandler
		{
			get { return messageHandler; }
		}
	}

	public class TouchDevice : AbstractDevice
	{
		readonly string name;
		internal Vector3 gyro;
		internal Quaternion orientation = Quaternion.identity;

		public Vector3 acceleration { get; }

		// Rotation rate; zero until the game enables the gyroscope.
		public Vector3 Gyro
		{
			get { return GyroEnabled ? gyro : Vector3.zero; }
		}

		// The phone's attitude in its own right-handed frame; identity until the game enables it.
		public Quaternion Orientation
		{
			get { return OrientationEnabled ? orientation : Quaternion.identity; }
		}

		// The touches of the last touch report (null before the first).
		public TouchState[] touches;

		public DPadState DPad;

		public string GetDeviceName()
		{
			return name;
		}

		// Where this phone's messages go from now on.
		public object Client
		{
			set { MessageHandler.Client = value; }
		}

		public event EventHandler<TouchChangedEventArgs> TouchChanged;
	}

	public class PalmDevice : AbstractDevice
	{
	}
}

// The game has a using directive for this namespace but uses none of its types: this keeps it there.
namespace BrassMonkey.UnityWrapper
{
	static class Namespace
	{
	}
}

// The game's link to the phones.
public class BMConnection
{
	static BMConnection instance;

	internal BrassMonkey.Devices.TouchDevice primary;

	public static BMConnection getInstance()
	{
		if (instance == null) instance = new BMConnection();
		return instance;
	}

	// The primary (first connected) phone, null while none is connected.
	public static BrassMonkey.Devices.TouchDevice ControllerDevice
	{
		get { return instance == null ? null : instance.primary; }
	}

	public object MessageHandler { set { } }

	public bool DiscoveryEnabled { get; set; } = true;

	public bool showLog { get; set; }

	public event Action<BrassMonkey.BMDevice> CapabilitiesReceived;
	public event Action<BrassMonkey.BMStatusEvent, BrassMonkey.Devices.TouchDevice> BMStatusChange;
	public event Action<BrassMonkey.IO.INetConnection, BrassMonkey.BMDevice, BrassMonkey.IO.ConnectionState, BrassMonkey.IO.ConnectionState> DeviceStateChange;

	public bool HasCapability(BrassMonkey.BMDevice device, BrassMonkey.BMCapability capability)
	{
		return device != null && device.capabilities.Contains(capability);
	}

	public void EnableGyro(BrassMonkey.BMDevice device, bool enable)
	{
		if (device == null) return;
		device.GyroEnabled = enable;
		Log("gyro " + enable);
	}

	public void EnableOrientation(BrassMonkey.BMDevice device, bool enable)
	{
		if (device == null) return;
		device.OrientationEnabled = enable;
		Log("orientation " + enable);
	}

	// Sends the device's (edited) layout to the phone.
	public void UpdateControlScheme(BrassMonkey.BMDevice device)
	{
		if (device == null) return;
		Log("control scheme sent");
	}

	public void SetControlMode(BrassMonkey.BMDevice device, BrassMonkey.ControlMode mode, string label)
	{
		if (device == null) return;
		Log("control mode " + mode + " " + label);
	}

	public void SetTouchInterval(BrassMonkey.BMDevice device, float interval)
	{
		if (device == null) return;
		Log("touch interval " + interval);
	}

	public void SetHostVisible(bool visible)
	{
		Log("host visible " + visible);
	}

	public void Vibrate(BrassMonkey.BMDevice device)
	{
		if (device == null) return;
		Log("vibrate");
	}

	void Log(string message)
	{
		if (showLog) Debug.Log("[BrassMonkey] " + message);
	}
}
