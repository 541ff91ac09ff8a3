/*
 * Shows message dialogs one at a time through the static ShowDialog. Messages wait in a queue, and
 * a message is displayed at once only when it is the sole entry. Each answer, given by a button
 * release or by proceed or cancel input in Update, goes through DoResponse. DoResponse runs the
 * matching delegate, dequeues the message, and then shows the next one or hides the overlay.
 * Static fields carry the current delegates, cursor state and pause flags from HandleMessage to
 * DoResponse. While the main menu is loaded, UDP errors are turned into error dialogs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DialogOverlayScreen : GUIScreen
{
    public static DialogOverlayScreen me;

    /// <summary>
    /// This is added to the text's half-height in FitBox, which gives the dialog box room beyond
    /// the text.
    /// </summary>
    private const float margin = 1f;

    public TextMesh titleText;
    public TextMesh dialogText;
    public Collider bounds;
    public Transform midSection;
    public Transform bottomSection;

    public Button okButton;
    public Button ok2Button;
    public Button cancel2Button;

    /// <summary>
    /// This lets a message be set before the overlay exists; Awake shows it and then clears it, so
    /// it appears only once.
    /// </summary>
    public static DialogMessage messageToShowOnAwake;
    private static string originalTitle;
    private TextMesh dialogTest;

    private static Utility.EmptyVoid okButtonDelegate;
    private static Utility.EmptyVoid cancelButtonDelegate;

    /// <summary>
    /// This reads true whenever the single ok button is inactive, so it is also true after the
    /// hideOkButton option hides that button.
    /// </summary>
    public bool twoButton
    {
        get { return !okButton.gameObject.activeSelf; }
        set
        {
            okButton.gameObject.SetActive(!value);
            ok2Button.gameObject.SetActive(value);
            cancel2Button.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// HandleMessage sets these for each message, and DoResponse reads them back to decide whether
    /// to restore the earlier pause state.
    /// </summary>
    private static bool gameWasPaused;
    private static bool pause;
    private static bool dontChangePause;

    Queue<DialogMessage> messageQueue = new Queue<DialogMessage>(3); 
    private static bool cursorState = true;
	
	public override void Awake()
	{
        base.Awake();

        me = this;
        // The overlay starts hidden; HandleMessage activates it.
        gameObject.SetActive(false);

        dialogTest = (Instantiate(dialogText.gameObject) as GameObject).GetComponent<TextMesh>();
        dialogTest.renderer.enabled = false;


        if (Application.loadedLevelName == LevelNames.mainMenu)
        {
            // The handler is removed before it is added, so running Awake again still leaves a
            // single subscription.
            UDPConnection.OnUDPError -= HandleUDPError;
            UDPConnection.OnUDPError += HandleUDPError;
        }

        // The title set in the scene is kept as the fallback for messages without a title.
        originalTitle = titleText.text;

        if (messageToShowOnAwake != null)
        {
            ShowDialog(messageToShowOnAwake);
            messageToShowOnAwake = null;
        }
	}

    private void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName != LevelNames.mainMenu)
        {
            UDPConnection.OnUDPError -= HandleUDPError;
        }

        // Messages still waiting from the previous level are dropped.
        messageQueue.Clear();
    }

    private static void HandleUDPError(UDPErrorEventArgs args)
    {
        ShowDialog(new DialogMessage { message = args.error, title = "Some sort of Multiplayer error!", isError = true });
    }

    public static void ShowDialog(DialogMessage message)
    {
        if (me)
        {
            me.messageQueue.Enqueue(message);
            // A count of 1 means no other dialog is on screen. Otherwise the message waits until
            // DoResponse has dequeued every message ahead of it.
            if (me.messageQueue.Count == 1)
            {
                HandleMessage(message);
            }
        }
    }

    private static void HandleMessage(DialogMessage message)
    {
        // The cursor state is saved so that DoResponse can restore it once the queue is empty.
        cursorState = Screen.showCursor;
        Screen.showCursor = true;

        if (message.isError)
        {
            if (DataManager.me)
            {
                DataManager.me.LogEvent("error", 
                    new Dictionary<string, string>
                    {
                       { "message" , message.message.Replace("\n", string.Empty).Replace("\r", string.Empty) }
                    });
            }
            Debug.LogError("Display error: "+message.message);
        }
        if (string.IsNullOrEmpty(message.title))
        {
            message.title = originalTitle;
        }

        if (me == null)
        {
            Debug.LogError("Tried to show error, but ErrorOverlayScreen is null! Error: " + message.message);
            return;
        }

        me.gameObject.SetActive(true);
        me.titleText.text = message.title;
        me.FitBox(message.message);

        pause = true;
        dontChangePause = false;

        // The button mode is set before options are read, so hideOkButton can then switch off the
        // single ok button.
        me.twoButton = message.twoButton;
        okButtonDelegate = message.okButtonDelegate;
        cancelButtonDelegate = message.cancelButtonDelegate;

        if (message.twoButton)
        {
            if (me.ok2Button.buttonText)
            {
                me.ok2Button.buttonText.text = "<i>" + message.okButtonText + "</i>";
            }
            if (me.cancel2Button.buttonText)
            {
                me.cancel2Button.buttonText.text = "<i>" + message.cancelButtonText + "</i>";
            }
        }
        else if (me.okButton.buttonText)
        {
            me.okButton.buttonText.text = "<i>" + message.okButtonText + "</i>";
        }

        // In one-button mode, hideOkButton leaves the dialog with no button. dontPause stops the
        // game from pausing. dontChangePause makes both the pause here and the unpause in
        // DoResponse skip.
        if (message.options != null)
        {
            foreach (int option in message.options)
            {
                switch (option)
                {
                    case DialogOptions.hideOkButton:
                        if (!message.twoButton)
                        {
                            me.okButton.gameObject.SetActive(false);
                        }
                        break;
                    case DialogOptions.dontPause:
                        pause = false;
                        break;
                    case DialogOptions.dontChangePause:
                        dontChangePause = true;
                        break;
                }
            }
        }

        // Only single-player games in the game level are paused. The earlier state is captured
        // first, so that DoResponse can restore it.
        if(pause && !dontChangePause && Application.loadedLevelName == LevelNames.gameLevel)
        {
            // pause the game
			if(MultiplayerController.SinglePlayer)
			{				
				gameWasPaused = GameController.GamePaused;
				GameController.RPC_Pause();
			}
        }

        me.gameObject.SetActive(true);

        AudioContainer.DialogUI.Play();
    }

    /// <summary>
    /// Buttons named "ok" and "cancel" answer the dialog with the matching delegate; any other name
    /// only gets the base handling.
    /// </summary>
    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);
		     
		switch(button.buttonNameString)
		{
        default:
			break;
		case "ok":
                DoResponse(okButtonDelegate);
			break;
		case "cancel":
                DoResponse(cancelButtonDelegate);
			break;
		} 
    }

    /// <summary>
    /// The response runs before Dequeue. If it calls ShowDialog, the queue count is at least 2, so
    /// the new message is only enqueued. After Dequeue it is then shown through Peek.
    /// </summary>
    private void DoResponse(Utility.EmptyVoid response)
    {
        if (pause && !dontChangePause && Application.loadedLevelName == LevelNames.gameLevel)
        {
            // unpause the game
            GameController.GamePaused = gameWasPaused;
        }

        if (response != null)
        {
            response();
        }
        // The delegates are cleared so that a later answer with no new message does not run them
        // again.
        okButtonDelegate = null;
        cancelButtonDelegate = null;

        messageQueue.Dequeue();

        if (messageQueue.Count > 0)
        {
            HandleMessage(messageQueue.Peek());
        }
        else
        {
            Screen.showCursor = cursorState;
            gameObject.SetActive(false);
        }
    }

    // 0 = no okButton, 1 = no pause, 2 = no unpause

    public void FitBox(string copy)
    {
        // Worked example: a text half-height of 1.5 gives a height of 2.5 and a mid-section y
        // scale of 2 + 2.5 - 0.5 = 4. The bottom section is then placed 4 units below the mid
        // section.
        dialogText.text = copy;


        float height = dialogText.renderer.bounds.extents.y + margin;

        
        midSection.localScale = new Vector3(midSection.localScale.x,
                                            2f + height - 0.5f,
                                            midSection.localScale.z);

        bottomSection.localPosition = midSection.localPosition - midSection.localScale.y * Vector3.up;

        // The whole dialog is shifted up by the text's half-height, which keeps taller messages
        // from reaching lower on screen.
        transform.localPosition = new Vector3(transform.localPosition.x,
                                                        dialogText.renderer.bounds.extents.y,
                                                        transform.localPosition.z);
    }

    void Update()
    {
        // In VR, a held left mouse button answers ok only in one-button mode, when okButton is
        // active.
        if (PlayerController.AnyProceedInputDown || (Input.GetMouseButton(0) && VRController.VRMode && !twoButton))
        {
            okButton.InvalidateButtonDown(); // answered by the press: the ok button's release answers not again
            DoResponse(okButtonDelegate);
        }
        else if (PlayerController.AnyCancelInputDown)
        {
            DoResponse(cancelButtonDelegate);
        }
    }
}
