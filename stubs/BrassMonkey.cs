// Stand-in for the Brass Monkey phone-controller SDK (namespaces BrassMonkey, BrassMonkey.Devices,
// BrassMonkey.IO and the global BMConnection). Its controller server is not rebuilt: the phones are
// simulated ones that the start program (its `phone` commands) or a test connects, moves and disconnects
// through BMConnection.Phone*; what the game pushes to a phone (layouts, control modes, vibration, calls)
// is printed.
using System;
using System.Collections.Generic;
using System.Linq;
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

		public override string ToString()
		{
			return (UpImage ? " image=" + UpImage.name : "") + (text != "" ? " text=\"" + text + "\"" : "") + (hidden ? " hidden" : "")
				+ (deadZone != 0 || width != 0 ? " deadZone=" + deadZone + " customArt=" + useCustomDpadImages + " size=" + width + "x" + height : "");
		}
	}

	// A phone's control layout; its display objects are made when first asked for.
	public class BMControlLayout
	{
		internal readonly Dictionary<string, BMDisplayObject> objects = new Dictionary<string, BMDisplayObject>();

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
		internal readonly Dictionary<BMDevice, BMControlLayout> layouts = new Dictionary<BMDevice, BMControlLayout>();

		public static BMControlScheme Instance
		{
			get
			{
				if (instance == null) instance = new BMControlScheme();
				return instance;
			}
		}

		public event DeviceLayoutCreatedHandler OnDeviceLayoutCreated;

		internal static void Reset() { instance = null; }

		internal void Create(BMDevice device)
		{
			layouts[device] = new BMControlLayout();
			OnDeviceLayoutCreated?.Invoke(device, layouts[device]);
		}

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
		// The phone whose message is being handled (null outside a message).
		public static BrassMonkey.BMDevice CurrentDevice { get; internal set; }

		public bool ThreadSafe { set { } }
	}

	public class MessageHandler
	{
		internal object client;

		public object Client { set { client = value; } }

		// Runs a script function on the phone: printed.
		public void Call(BrassMonkey.BMDevice device, string method, object[] args)
		{
			BMConnection.Push(device, "call " + method + "(" + string.Join(", ", args ?? new object[0]) + ")");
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

		internal TouchDevice(string name) { this.name = name; }

		public override string ToString() { return name; }

		public Vector3 acceleration { get; internal set; }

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

		internal void Touch(TouchState[] report)
		{
			touches = report;
			TouchChanged?.Invoke(this, new TouchChangedEventArgs { TouchSet = new TouchSet { Touches = report } });
		}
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
	readonly List<BrassMonkey.Devices.TouchDevice> phones = new List<BrassMonkey.Devices.TouchDevice>();
	object handler;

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

	// Where phone messages go when the phone has no Client of its own.
	public object MessageHandler { set { handler = value; } }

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
		Push(device, "gyro " + enable);
	}

	public void EnableOrientation(BrassMonkey.BMDevice device, bool enable)
	{
		if (device == null) return;
		device.OrientationEnabled = enable;
		Push(device, "orientation " + enable);
	}

	// Sends the device's (edited) layout to the phone.
	public void UpdateControlScheme(BrassMonkey.BMDevice device)
	{
		BrassMonkey.BMControlLayout layout = BrassMonkey.BMControlScheme.Instance.GetLayoutForDevice(device);
		if (layout == null) return;
		Push(device, "layout" + string.Concat(layout.objects.Select(o => " | " + o.Key + o.Value)));
	}

	public void SetControlMode(BrassMonkey.BMDevice device, BrassMonkey.ControlMode mode, string label)
	{
		if (device == null) return;
		Push(device, "control mode " + mode + (label != "" ? " \"" + label + "\"" : ""));
	}

	public void SetTouchInterval(BrassMonkey.BMDevice device, float interval)
	{
		if (device == null) return;
		Push(device, "touch interval " + interval);
	}

	public void SetHostVisible(bool visible)
	{
		Debug.Log("[BrassMonkey] host visible " + visible);
	}

	public void Vibrate(BrassMonkey.BMDevice device)
	{
		if (device == null) return;
		Push(device, "vibrate");
	}

	internal static void Push(BrassMonkey.BMDevice device, string what)
	{
		Debug.Log("[phone " + ((BrassMonkey.Devices.TouchDevice)device).GetDeviceName() + "] " + what);
	}

	// ---- the simulated phones, driven by the start program's `phone` commands ----

	// A new world (start program or test): no phones, no handlers.
	internal static void Reset()
	{
		instance = null;
		BrassMonkey.BMControlScheme.Reset();
	}

	public static BrassMonkey.Devices.TouchDevice Phone(string name)
	{
		return instance == null ? null : instance.phones.FirstOrDefault(p => p.GetDeviceName() == name);
	}

	// A phone joins: connected, primary if it is the first, its capabilities (gyro, orientation) and its layout.
	public static void PhoneConnect(string name)
	{
		BMConnection c = getInstance();
		var phone = new BrassMonkey.Devices.TouchDevice(name);
		phone.capabilities.Add(BrassMonkey.BMCapability.GYRO);
		phone.capabilities.Add(BrassMonkey.BMCapability.ORIENTATION);
		c.phones.Add(phone);
		Debug.Log("[BrassMonkey] " + name + " connected");
		c.DeviceStateChange?.Invoke(null, phone, BrassMonkey.IO.ConnectionState.INITIALIZED, BrassMonkey.IO.ConnectionState.CONNECTED);
		if (c.primary == null) PhoneStatus(name, BrassMonkey.BMStatusEvent.PRIMARY_SWAPPED);
		c.CapabilitiesReceived?.Invoke(phone);
		BrassMonkey.BMControlScheme.Instance.Create(phone);
	}

	public static void PhoneDisconnect(string name)
	{
		BrassMonkey.Devices.TouchDevice phone = Phone(name);
		if (phone == null) return;
		instance.phones.Remove(phone);
		BrassMonkey.BMControlScheme.Instance.layouts.Remove(phone);
		Debug.Log("[BrassMonkey] " + name + " disconnected");
		instance.DeviceStateChange?.Invoke(null, phone, BrassMonkey.IO.ConnectionState.CONNECTED, BrassMonkey.IO.ConnectionState.DISCONNECTED);
		if (instance.primary != phone) return;
		instance.primary = null;
		if (instance.phones.Count > 0) PhoneStatus(instance.phones[0].GetDeviceName(), BrassMonkey.BMStatusEvent.PRIMARY_SWAPPED);
	}

	// PAUSED / RESUMED from the phone's app; PRIMARY_SWAPPED makes this phone the primary one.
	public static void PhoneStatus(string name, BrassMonkey.BMStatusEvent status)
	{
		BrassMonkey.Devices.TouchDevice phone = Phone(name);
		if (phone == null) return;
		if (status == BrassMonkey.BMStatusEvent.PRIMARY_SWAPPED) instance.primary = phone;
		instance.BMStatusChange?.Invoke(status, phone);
	}

	// A control's message (`onJump("down")`): to the phone's Client if set, else to the MessageHandler, with
	// MessageChannel.CurrentDevice the phone during the call.
	public static void PhoneMessage(string name, string method, string state)
	{
		BrassMonkey.Devices.TouchDevice phone = Phone(name);
		object target = phone == null ? null : phone.MessageHandler.client ?? instance.handler;
		System.Reflection.MethodInfo m = target == null ? null : target.GetType().GetMethod(method);
		if (instance != null && instance.showLog) Debug.Log("[BrassMonkey] " + name + ": " + method + "(" + state + ")");
		if (m == null) { Debug.Log("[BrassMonkey] no handler for " + method); return; }
		BrassMonkey.IO.MessageChannel.CurrentDevice = phone;
		try { m.Invoke(target, new object[] { state }); }
		catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
		finally { BrassMonkey.IO.MessageChannel.CurrentDevice = null; }
	}

	// The phone's sensors and d-pad: accel, gyro (x y z), orientation (Euler degrees x y z), dpad (h v).
	public static void PhoneSensor(string name, string sensor, float[] v)
	{
		BrassMonkey.Devices.TouchDevice phone = Phone(name);
		if (phone == null) return;
		switch (sensor)
		{
			case "accel": phone.acceleration = new Vector3(v[0], v[1], v[2]); break;
			case "gyro": phone.gyro = new Vector3(v[0], v[1], v[2]); break;
			case "orientation": phone.orientation = Quaternion.Euler(v[0], v[1], v[2]); break;
			case "dpad": phone.DPad = new BrassMonkey.Devices.DPadState { horizontal = v[0], vertical = v[1] }; break;
		}
	}

	public static void PhoneTouches(string name, BrassMonkey.Devices.TouchState[] touches)
	{
		BrassMonkey.Devices.TouchDevice phone = Phone(name);
		if (phone != null) phone.Touch(touches);
	}
}
