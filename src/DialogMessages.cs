/*
 * Defines the game's dialog boxes as shared static DialogMessage templates, each with text, title,
 * buttons, option codes and the delegates run when OK or Cancel is pressed. DialogOptions holds
 * the option codes, and DialogMessage's copy constructor gives a separate instance to edit.
 */
using UnityEngine;

using System;

public static class DialogMessages
{
    public static DialogMessage portLocked = new DialogMessage()
    {
       message = "Go change your port in the settings screen! (lil gear icon)",
       title = "Port locked?!",
       isError = true
    };

    public static DialogMessage disconnectedFromServer = new DialogMessage()
    {
       message = "Server went poof!",
       title = "Disco!",
       isError = true
    };

    public static DialogMessage tooManyPlayersForSnake = new DialogMessage()
    {
       message = "Snake Mode currently only supports one player, tell your friend(s) to F the F off.",
       title = "Buku!",
       isError = true
    };

    /// <summary>
    /// OK clears the replay id first, so the reset runs without one.
    /// </summary>
    public static DialogMessage NoReplayDataFound = new DialogMessage()
    {
        message = "There was an error loading the replay data!",
        title = "Whoops!",
        isError = true,
        okButtonDelegate = delegate {
            GameController.replayID = null;
            GameController.RPC_Reset(true);
        }
    };

    /// <summary>
    /// The hideOkButton code means this box is shown without its OK button.
    /// </summary>
    public static DialogMessage loading = new DialogMessage()
    {
       message = "Loading the game, coming right up......",
       title = "Here we go!",
       options = new int[]{ DialogOptions.hideOkButton }
    };

    /// <summary>
    /// OK leaves the network session, resets world map progress and returns to the main menu;
    /// options carries the dontPause code.
    /// </summary>
    public static DialogMessage finishedHard = new DialogMessage()
    {
       message = "You rock! More content coming soon,\nkeep an eye on ourgames.example!",
       title = "We've got a winnar!",
       options = new int[]{ DialogOptions.dontPause },
       okButtonDelegate = delegate{
           UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
           WorldMap.ResetGame();
           Application.LoadLevel(LevelNames.mainMenu);
       }
    };

    /// <summary>
    /// Same OK actions as finishedHard, with a message for the easy branch.
    /// </summary>
    public static DialogMessage finishedEasy = new DialogMessage()
    {
       message = "You finished!! But... that was the easy branch!\nNext time, try some hard knots for a real challenge!",
       title = "Your cosmic destiny yet awaits.",
       options = new int[]{ DialogOptions.dontPause },
       okButtonDelegate = delegate{
           UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
           WorldMap.ResetGame();
           Application.LoadLevel(LevelNames.mainMenu);
       }
    };

    /// <summary>
    /// This and the next three tutorial messages set no options and no delegates.
    /// </summary>
    public static DialogMessage getBarrels = new DialogMessage()
    {
       message = "Collect barrels to rack up points, and go faster!",
       title = "Gotta go fast."
    };
    public static DialogMessage getHalfTheBarrels = new DialogMessage()
    {
       message = "Collect at least half the barrels in a level to unlock the next level.",
       title = "Gotta catch (half of) em all!"
    };
    public static DialogMessage halfBarrelsGotten = new DialogMessage()
    {
       message = "You got half! Follow the arrow to the end gate\nto continue to the next level!",
       title = "Barrels Get!"
    };
    public static DialogMessage doKnot = new DialogMessage()
    {
       message = "Collect each lit barrel in order, complete the \"knot,\" \nand unlock a harder next level!",
       title = "Hello Knots"
    };

    /// <summary>
    /// The message holds three format placeholders, {0} to {2}, that must be filled before display.
    /// No delegate is set in this template.
    /// </summary>
    public static DialogMessage newVersion = new DialogMessage()
    {
       message = "The lastest version is {0} ({1}):\n{2}\nClick Download to get the new version (will open your browser)",
       title = "New Version Available!",
       twoButton = true,
       okButtonText = "Download"
    };

    /// <summary>
    /// No delegate is set on either button in this template.
    /// </summary>
    public static DialogMessage confirmClearLocal = new DialogMessage()
    {
       message = "Are you sure you want to delete all your local data?",
       title = "Really destroy everything?",
       twoButton = true,
       okButtonText = "Clear"
    };

    /// <summary>
    /// dontChangePause is given instead of dontPause. OK unpauses only this player, then
    /// disconnects, resets the world map and loads the main menu.
    /// </summary>
    public static DialogMessage confirmResetGame = new DialogMessage()
    {
       message = "Leaving the game will reset your game progess. Are you sure?",
       title = "Really Reset?",
       twoButton = true,
       options = new int[]{ DialogOptions.dontChangePause },
       okButtonText = "Reset",
       okButtonDelegate = delegate{
           GameController.UnPauseJustMe();
           UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
           WorldMap.ResetGame();
           Application.LoadLevel(LevelNames.mainMenu);
       }
    };

    /// <summary>
    /// OK opens the feedback page in the browser through Application.OpenURL.
    /// </summary>
    public static DialogMessage confirmOpenWebpage = new DialogMessage()
    {
       message = "This will open your browser. Rift off!",
       title = "Leaving VR!",
       twoButton = true,
       okButtonText = "I'm Ready",
       okButtonDelegate = delegate { Application.OpenURL("http://www.ourgames.example/gimbalcop/feedback/"); }
    };
}
/// <summary>
/// Option codes are plain numbers listed one by one in options, not bit flags, so several are
/// combined as separate array entries.
/// </summary>
public class DialogOptions
{
    public const int hideOkButton = 0;
    public const int dontPause = 1;
    public const int dontChangePause = 2;
}

public class DialogMessage
{ 
    public string message;
    public string title;
    public bool isError;
    public bool twoButton;
    public string okButtonText = "OK";
    public string cancelButtonText = "Cancel";
    public Utility.EmptyVoid okButtonDelegate;
    public Utility.EmptyVoid cancelButtonDelegate;
    public int[] options;

    public DialogMessage()
    {
    }

    /// <summary>
    /// Copies every field, but the options array and the delegates are shared with the original.
    /// Editing an entry of options in the copy changes the template too, so replace the array
    /// instead.
    /// </summary>
    public DialogMessage(DialogMessage orig)
    {
        this.message = orig.message;
        this.title = orig.title;
        this.isError = orig.isError;
        this.twoButton = orig.twoButton ;
        this.okButtonDelegate = orig.okButtonDelegate ;
        this.cancelButtonDelegate = orig.cancelButtonDelegate ;
        this.okButtonText = orig.okButtonText ;
        this.cancelButtonText = orig.cancelButtonText ;
        this.options = orig.options;
    }
}
