// Stand-in for the Sixense (Razer Hydra) motion-controller plugin: SixenseInput and SixensePlugin.
// No controller is attached until one is plugged in (Plug): GetController answers null for an empty hand.
// The hand and button enums (SixenseHands, SixenseButtons) belong to the game, so they are taken
// here as System.Enum and read by their numbers (hand index; buttons are bit flags).
using System;
using UnityEngine;

public class SixenseInput : MonoBehaviour
{
	public class Controller
	{
		public Quaternion Rotation = Quaternion.identity;
		public Vector3 Position = Vector3.zero;

		// Buttons held now (bit flags of SixenseButtons).
		public int Buttons;

		internal int polledButtons, previousButtons;
		internal int polledFrame = -1;

		// Takes over the held buttons once a frame, so Down/Up report the change since the last frame.
		internal void Poll()
		{
			if (polledFrame == Time.frameCount) return;
			polledFrame = Time.frameCount;
			previousButtons = polledButtons;
			polledButtons = Buttons;
		}

		public bool GetButton(Enum button)
		{
			Poll();
			return (polledButtons & Convert.ToInt32(button)) != 0;
		}

		public bool GetButtonDown(Enum button)
		{
			Poll();
			int bit = Convert.ToInt32(button);
			return (polledButtons & bit) != 0 && (previousButtons & bit) == 0;
		}

		public bool GetButtonUp(Enum button)
		{
			Poll();
			int bit = Convert.ToInt32(button);
			return (polledButtons & bit) == 0 && (previousButtons & bit) != 0;
		}
	}

	static readonly Controller[] controllers = new Controller[3];

	// The controller held in that hand, or null while none is plugged in.
	public static Controller GetController(Enum hand)
	{
		int i = Convert.ToInt32(hand);
		return i >= 0 && i < controllers.Length ? controllers[i] : null;
	}

	// Plugs a controller into that hand (the start program's `hydra` command, or a test) or unplugs it;
	// answers the controller now held there.
	public static Controller Plug(Enum hand, bool plugged)
	{
		int i = Convert.ToInt32(hand);
		if (!plugged) controllers[i] = null;
		else if (controllers[i] == null) controllers[i] = new Controller();
		return controllers[i];
	}

	// The plugin polls the base station every frame.
	void Update()
	{
		foreach (Controller c in controllers)
			if (c != null) c.Poll();
	}
}

public static class SixensePlugin
{
	// Opens the driver; with no base station there is nothing more to do. 0 is success.
	public static int sixenseInit()
	{
		return 0;
	}
}
