/*
 * Base clickable element that takes pointer and hotkey events, tracks press state, drag deltas and
 * long holds, and forwards presses, releases and moves to its ActionAcceptor. Each handler rejects
 * non-primary mouse buttons unless acceptMoreClicks is set, while touches always pass. Update
 * polls the hotkey and follows the mouse while pressed. It also fires OnButtonLongHeld once after
 * 0.3 seconds of holding, and wasLongHolding blocks repeats until the next press resets it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Button : Positionable  
{
	/// <summary>
	/// Seconds a press must last before Update calls OnButtonLongHeld.
	/// </summary>
	const float heldThreshhold = 0.3f;

	public ActionAcceptor acceptor;
	GUIScreen _screen;
	
	/// <summary>
	/// Casts the acceptor to GUIScreen on first read and caches the result. A null acceptor yields
	/// null, and an acceptor of another type makes the cast throw.
	/// </summary>
	public GUIScreen screen
	{
		get {
			if( _screen == null )
				_screen = (GUIScreen)acceptor;
			return _screen;
		}
	}
	public ButtonName buttonName;
	public string buttonNameString;
	public string args;
	
	public string hotkey = string.Empty;
	
	public TextMesh buttonText;
	
	public GameObject buttonBillboard;
	
	
	protected RaycastHit hit;
	
	/// <summary>
	/// Last pointer position. Zero also means no earlier position is known, so the next move
	/// records no delta.
	/// </summary>
	public Vector2 clickPosition = Vector2.zero;
	
	/// <summary>
	/// Pointer movement between the two most recent OnButtonMove calls; it is reset to zero on
	/// release.
	/// </summary>
	public Vector2 clickDXY = Vector2.zero;
	
	public bool passThrough = false;
	
	public bool clickDown = false;
	public bool wasLongHolding = false;
	
	/// <summary>
	/// Infinity until the first press, so the long-hold time check cannot pass before then.
	/// </summary>
	protected float timeDowned = Mathf.Infinity;
	
	/// <summary>
	/// Returns false only when the event is filtered out; a rejected press leaves all state
	/// unchanged.
	/// </summary>
	public virtual bool OnButtonDown(int buttonNum = 0, bool isTouch = false)
	{
		//always accepting touches regardless of acceptMoreClicks
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		clickDown = true;
		// Start of the hold; Update compares Time.time against this to detect a long hold.
		timeDowned = Time.time;
		wasLongHolding = false;
		if(acceptor != null)
		{
			acceptor.DoButtonDown(this, buttonNum, isTouch);
		}
		else {
			Debug.LogWarning("no screen in "+name,this);
		}
		
		return true;
	}
	public void InvalidateButtonDown() {
		clickDown = false;
	}
	
	public bool acceptMoreClicks = false;
	
	public virtual bool OnButtonUp(int buttonNum = 0, bool isTouch = false)
	{
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		// Only a release that follows an accepted press reaches the acceptor, so
		// InvalidateButtonDown cancels a pending click.
		if(clickDown)
		{
			if(acceptor != null)
			{
				acceptor.DoButtonUp(this, buttonNum, isTouch);
			}
			else
			{
				Debug.LogWarning("no acceptor in "+name,this);
			}
		}
		clickDown = false;
		
		
		
		// clickPosition keeps the release point: the subclasses read it after this returns
		clickDXY = Vector2.zero;
		// The UI select sound plays on every accepted release, even one with no prior press.
		if(AudioContainer.SelectUI.enabled)
			AudioContainer.SelectUI.Play();
		
		return true;
	}
	
	public virtual bool OnButtonOffAndUp(int buttonNum = 0, bool isTouch = false)
	{
		//always accepting touches regardless of acceptMoreClicks
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		clickDXY = Vector2.zero;
		return true;
	}
	
	public virtual bool OnButton(int buttonNum = 0, bool isTouch = false)
	{
		//always accepting touches regardless of acceptMoreClicks
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		return true;
	}
	
	public virtual bool OnButtonLongHeld(int buttonNum = 0, bool isTouch = false)
	{
		//always accepting touches regardless of acceptMoreClicks
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		wasLongHolding = true;
		return true;
	}
	
	public virtual bool OnButtonMove(Vector2 position, int buttonNum = 0, bool isTouch = false)
	{
		//always accepting touches regardless of acceptMoreClicks
		if (!acceptMoreClicks && buttonNum > 0 && !isTouch)
		{
			return false;
		}
		
		// The delta is skipped while clickPosition is still zero. Example: a first move to
		// (100,50) is stored and clickDXY stays zero; a later move to (110,50) gives a clickDXY of
		// (10,0).
		if (clickPosition != Vector2.zero)
		{
			clickDXY = position - clickPosition;
		}
		
		clickPosition = position;
		if (acceptor != null)
		{
			acceptor.DoTouchMove(this, buttonNum, isTouch);
		}
		
		return true;
	}
	
	public virtual void Awake() {}
	/// <summary>
	/// Positioning needs the screen's camera, so buttons with doPosition set require a GUIScreen
	/// acceptor.
	/// </summary>
	public virtual void Start() 
	{

		if(doPosition)
		{
			if(screen)
				Position(screen.cam);
			else
				Debug.LogWarning("screen null, wtf?",this);
		}
	}
	
	public void OnHover()
	{
	}
	
	
	
	public virtual  void Update () 
	{
		if (clickDown)
		{
			// While pressed, the mouse position overwrites clickPosition every frame, so
			// subclasses read the live pointer.
			clickPosition = Input.mousePosition;
		}
		
		// A hotkey drives the same down, up and held handlers as a click, always as button 0.
		if (!String.IsNullOrEmpty(hotkey))
		{
			if (Input.GetKeyDown(hotkey))
			{
				OnButtonDown();
			}
			else if (Input.GetKeyUp(hotkey))
			{
				OnButtonUp();
			}
			else if (Input.GetKey(hotkey))
			{
				OnButton();
			}
		}
		
		// Example: pressed at Time.time 2.0, the first frame after 2.3 calls OnButtonLongHeld. The
		// base handler then sets wasLongHolding, which stops further calls until the next press.
		if (clickDown && !wasLongHolding && Time.time - timeDowned > heldThreshhold)
		{
			OnButtonLongHeld();
		}
		
	}
	public int row;
	
	protected Ray ray;
	
	/// <summary>
	/// Tints the billboard and label grey without disabling input.
	/// </summary>
	public void GreyOutButton()
	{
		if(buttonBillboard != null)
			buttonBillboard.renderer.material.color = Color.gray;
		if(buttonText != null)
			buttonText.renderer.material.color = Color.gray;
	}
	
	/// <summary>
	/// Hides the billboard and label before deactivating the whole object. EnableButton reverses
	/// this in the opposite order.
	/// </summary>
	public void DisableButton()
	{
		if(buttonBillboard != null)
			buttonBillboard.renderer.enabled = false;
		if(buttonText != null)
			buttonText.renderer.enabled = false;

		//stop collision here
		this.gameObject.SetActive(false);
	}
	public void EnableButton()
	{
		this.gameObject.SetActive(true);
		if(buttonBillboard != null)
			buttonBillboard.renderer.enabled = true;
		if(buttonText != null)
			buttonText.renderer.enabled = true;
	}
}
