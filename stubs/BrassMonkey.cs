// Stand-in for the Brass Monkey phone-controller SDK (namespaces BrassMonkey, BrassMonkey.Devices,
// BrassMonkey.IO, BrassMonkey.UnityWrapper and the global BMConnection). Its controller server is not
// rebuilt and no phone ever connects over the network: the start program or a test plays the phones
// through BrassMonkey.UnityWrapper.PhoneSimulator (connect, tilt, touch, press, send a message,
// disconnect). Every event is raised at once on the caller's thread, which is the engine's main
// thread. What the game sends back (control schemes, control modes, vibrations, calls to the phone)
// is recorded on the device so a run can check it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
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
		// The controller-server version the game asks for (kept only: there is no server here).
		public static Version RequiredVersion { get; private set; }

		public static void SetRequiredVersion(Version version)
		{
			RequiredVersion = version;
		}
	}

	public class BMDevice
	{
		readonly Dictionary<int, BrassMonkey.IO.MessageChannel> channels = new Dictionary<int, BrassMonkey.IO.MessageChannel>();
		internal readonly HashSet<BMCapability> capabilities = new HashSet<BMCapability>();

		// What the game has asked of this phone, kept for a run to check.
		public bool GyroEnabled { get; internal set; }
		public bool OrientationEnabled { get; internal set; }
		public ControlMode Mode { get; internal set; }
		public string ModeLabel { get; internal set; }
		public float TouchInterval { get; internal set; }
		public int Vibrations { get; internal set; }
		public int ControlSchemeUpdates { get; internal set; }

		public BrassMonkey.IO.MessageChannel GetChannel(int id)
		{
			BrassMonkey.IO.MessageChannel channel;
			if (!channels.TryGetValue(id, out channel))
			{
				channel = new BrassMonkey.IO.MessageChannel(id);
				channels[id] = channel;
			}
			return channel;
		}
	}

	// One element of a phone's control layout.
	public class BMDisplayObject
	{
		public readonly string name;
		public Texture2D UpImage;
		public string text = string.Empty;
		public bool hidden;
		public float deadZone;
		public bool useCustomDpadImages;
		public float width;
		public float height;

		public BMDisplayObject(string name)
		{
			this.name = name;
		}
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
				o = new BMDisplayObject(name);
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

		internal void CreateLayout(BMDevice device)
		{
			BMControlLayout layout = new BMControlLayout();
			layouts[device] = layout;
			if (OnDeviceLayoutCreated != null) OnDeviceLayoutCreated(device, layout);
		}

		internal void RemoveLayout(BMDevice device)
		{
			layouts.Remove(device);
		}

		internal static void Reset()
		{
			instance = null;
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
		// The phone whose message is being handled right now (null outside a message).
		public static BrassMonkey.BMDevice CurrentDevice { get; internal set; }

		public readonly int id;

		// Whether the channel's events come on the main thread; here they always do.
		public bool ThreadSafe { get; set; }

		internal MessageChannel(int id)
		{
			this.id = id;
		}
	}

	// Routes a phone's messages: to Client if set, else to BMConnection's MessageHandler.
	public class MessageHandler
	{
		public object Client { get; set; }

		// Methods the game asked the phone to run, in order: method name and arguments.
		public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

		public void Call(BrassMonkey.BMDevice device, string method, object[] args)
		{
			Calls.Add(new KeyValuePair<string, object[]>(method, args));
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

		public TouchState(int touchID, TouchPhase phase, Vector2 normalisedPosition)
		{
			this.touchID = touchID;
			this.phase = phase;
			NormalisedPosition = normalisedPosition;
		}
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

		internal TouchDevice(string name)
		{
			this.name = name;
		}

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

		internal void RaiseTouchChanged(TouchState[] set)
		{
			if (TouchChanged != null) TouchChanged(this, new TouchChangedEventArgs { TouchSet = new TouchSet { Touches = set } });
		}
	}

	public class PalmDevice : AbstractDevice
	{
	}
}

namespace BrassMonkey.UnityWrapper
{
	using BrassMonkey.Devices;
	using BrassMonkey.IO;

	// For the start program and tests: plays the phones that would connect to the game.
	public static class PhoneSimulator
	{
		class Link : INetConnection
		{
		}

		// Connects a phone (with gyroscope and orientation sensors) and raises, in order:
		// DeviceStateChange up to CONNECTED, PRIMARY_SWAPPED if it is the first phone,
		// CapabilitiesReceived and OnDeviceLayoutCreated.
		public static TouchDevice Connect(string name)
		{
			TouchDevice device = new TouchDevice(name);
			device.capabilities.Add(BMCapability.GYRO);
			device.capabilities.Add(BMCapability.ORIENTATION);
			BMConnection connection = BMConnection.getInstance();
			INetConnection link = new Link();
			connection.devices.Add(device);
			connection.RaiseStateChange(link, device, ConnectionState.DISCONNECTED, ConnectionState.CONNECTING);
			connection.RaiseStateChange(link, device, ConnectionState.CONNECTING, ConnectionState.INITIALIZED);
			connection.RaiseStateChange(link, device, ConnectionState.INITIALIZED, ConnectionState.CONNECTED);
			if (connection.primary == null) MakePrimary(device);
			connection.RaiseCapabilities(device);
			BMControlScheme.Instance.CreateLayout(device);
			return device;
		}

		// Drops the phone (DISCONNECTED, or FORCE_DISCONNECTED when forced); if it was the primary
		// phone, the next connected one becomes primary.
		public static void Disconnect(TouchDevice device, bool forced = false)
		{
			BMConnection connection = BMConnection.getInstance();
			if (!connection.devices.Remove(device)) return;
			BMControlScheme.Instance.RemoveLayout(device);
			connection.RaiseStateChange(new Link(), device, ConnectionState.CONNECTED,
				forced ? ConnectionState.FORCE_DISCONNECTED : ConnectionState.DISCONNECTED);
			if (connection.primary == device)
			{
				connection.primary = null;
				if (connection.devices.Count > 0) MakePrimary(connection.devices[0]);
			}
		}

		// Makes the phone the primary one (BMConnection.ControllerDevice) and raises PRIMARY_SWAPPED.
		public static void MakePrimary(TouchDevice device)
		{
			BMConnection connection = BMConnection.getInstance();
			connection.primary = device;
			connection.RaiseStatus(BMStatusEvent.PRIMARY_SWAPPED, device);
		}

		public static void Pause(TouchDevice device)
		{
			BMConnection.getInstance().RaiseStatus(BMStatusEvent.PAUSED, device);
		}

		public static void Resume(TouchDevice device)
		{
			BMConnection.getInstance().RaiseStatus(BMStatusEvent.RESUMED, device);
		}

		// The phone sends a message, e.g. Send(phone, "onJump", "down").
		public static void Send(TouchDevice device, string method, params object[] args)
		{
			BMConnection.getInstance().Deliver(device, method, args);
		}

		public static void Tilt(TouchDevice device, Vector3 acceleration)
		{
			device.acceleration = acceleration;
		}

		public static void Turn(TouchDevice device, Vector3 gyro, Quaternion orientation)
		{
			device.gyro = gyro;
			device.orientation = orientation;
		}

		public static void SetDPad(TouchDevice device, float horizontal, float vertical)
		{
			device.DPad = new DPadState { horizontal = horizontal, vertical = vertical };
		}

		// A touch report: becomes the phone's touches and raises its TouchChanged.
		public static void Touch(TouchDevice device, params TouchState[] touches)
		{
			device.touches = touches;
			device.RaiseTouchChanged(touches);
		}

		// Forgets every phone, handler and setting (between runs).
		public static void Reset()
		{
			BMConnection.Reset();
			BMControlScheme.Reset();
			MessageChannel.CurrentDevice = null;
		}
	}
}

// The game's link to the phones.
public class BMConnection
{
	static BMConnection instance;

	internal readonly List<BrassMonkey.Devices.TouchDevice> devices = new List<BrassMonkey.Devices.TouchDevice>();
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

	// Receives the messages of phones that have no Client of their own.
	public object MessageHandler { get; set; }

	public bool DiscoveryEnabled { get; set; } = true;

	public bool showLog { get; set; }

	// Whether the game shows itself on the phones' host list.
	public bool HostVisible { get; private set; } = true;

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
		device.ControlSchemeUpdates++;
		Log("control scheme sent");
	}

	public void SetControlMode(BrassMonkey.BMDevice device, BrassMonkey.ControlMode mode, string label)
	{
		if (device == null) return;
		device.Mode = mode;
		device.ModeLabel = label;
		Log("control mode " + mode + " " + label);
	}

	public void SetTouchInterval(BrassMonkey.BMDevice device, float interval)
	{
		if (device == null) return;
		device.TouchInterval = interval;
		Log("touch interval " + interval);
	}

	public void SetHostVisible(bool visible)
	{
		HostVisible = visible;
		Log("host visible " + visible);
	}

	public void Vibrate(BrassMonkey.BMDevice device)
	{
		if (device == null) return;
		device.Vibrations++;
		Log("vibrate");
	}

	void Log(string message)
	{
		if (showLog) Debug.Log("[BrassMonkey] " + message);
	}

	internal void RaiseStateChange(BrassMonkey.IO.INetConnection link, BrassMonkey.BMDevice device, BrassMonkey.IO.ConnectionState from, BrassMonkey.IO.ConnectionState to)
	{
		Log(from + " -> " + to);
		if (DeviceStateChange != null) DeviceStateChange(link, device, from, to);
	}

	internal void RaiseStatus(BrassMonkey.BMStatusEvent status, BrassMonkey.Devices.TouchDevice device)
	{
		Log("status " + status);
		if (BMStatusChange != null) BMStatusChange(status, device);
	}

	internal void RaiseCapabilities(BrassMonkey.BMDevice device)
	{
		if (CapabilitiesReceived != null) CapabilitiesReceived(device);
	}

	// Calls the public method of that name on the phone's Client, or else on MessageHandler, with
	// MessageChannel.CurrentDevice set to the phone for the length of the call.
	internal void Deliver(BrassMonkey.Devices.TouchDevice device, string method, object[] args)
	{
		object target = device.MessageHandler.Client ?? MessageHandler;
		if (target == null)
		{
			Log("no handler for " + method);
			return;
		}
		MethodInfo m = null;
		foreach (MethodInfo candidate in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			if (candidate.Name == method && candidate.GetParameters().Length == args.Length)
			{
				m = candidate;
				break;
			}
		if (m == null)
		{
			Log(target.GetType().Name + " has no " + method);
			return;
		}
		Log(method + " -> " + target.GetType().Name);
		BrassMonkey.BMDevice previous = BrassMonkey.IO.MessageChannel.CurrentDevice;
		BrassMonkey.IO.MessageChannel.CurrentDevice = device;
		try
		{
			m.Invoke(target, args);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		finally
		{
			BrassMonkey.IO.MessageChannel.CurrentDevice = previous;
		}
	}

	internal static void Reset()
	{
		instance = null;
	}
}
