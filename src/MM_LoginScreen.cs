/*
 * Login screen that restores remembered credentials from PlayerPrefs when shown and, on ok, hands
 * the email and a hashed password to DataManager before returning to the main screen. A remembered
 * password is never put back as plain text: the field is filled with spaces matching the stored
 * length, and the same padding becomes defaultText. An untouched field therefore matches
 * defaultText, and the cached hash is reused. Any edit makes the text differ, so the new text is
 * MD5-hashed, and with remember on the email, hash and length are saved.
 */
using UnityEngine;
using System.Collections;

public class MM_LoginScreen : GUIScreen
{
    public static MM_LoginScreen me;

    public TextField email;
    public TextField pass;
    public ToggleButton remember;

    public string hPass; // hashed pass cache
    public bool passIsHashed; // we need to know if we're working with a hashed or unhashed (new) password

    public override void Awake()
    {
        me = this;
        base.Awake();
    }

    #region GUIScreen Overrides

    public override IEnumerator TransitionIn()
    {
        gameObject.SetActive(true);

        // TransitionIn is an iterator, so nothing here runs until it is stepped, and it waits one
        // frame after activating the object before reading prefs.
        yield return null;

        if (remember)
        {
            if (PlayerPrefs.HasKey(PlayerPrefsKeys.remember))
            {
                // Any stored value above zero turns the toggle on.
                remember.state = PlayerPrefs.GetInt(PlayerPrefsKeys.remember) > 0;
            }
        }
        else
        {
            Debug.LogWarning("Remember toggle not set in login screen");
        }

        if (email)
        {
            if (PlayerPrefs.HasKey(PlayerPrefsKeys.email))
            {
                email.Text = PlayerPrefs.GetString(PlayerPrefsKeys.email);
            }
        }
        else
        {
            Debug.LogWarning("e-mail textfield not set in login screen");
        }

        if (pass)
        {
            if (PlayerPrefs.HasKey(PlayerPrefsKeys.pass) && PlayerPrefs.HasKey(PlayerPrefsKeys.passLength))
            {
                passIsHashed = true;
                hPass = PlayerPrefs.GetString(PlayerPrefsKeys.pass);
                // Example: a stored length of 8 fills both Text and defaultText with 8 spaces.
                pass.Text = pass.defaultText = string.Empty.PadLeft(PlayerPrefs.GetInt(PlayerPrefsKeys.passLength));
            }
        }
        else
        {
            Debug.LogWarning("password textfield not set in login screen");
        }
    }

    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);

        switch (button.buttonNameString)
        {
            case "remember":
                // if the Remember button didn't come with event data, cache it now
                if (!remember)
                {
                    remember = (ToggleButton)button;
                }

                // Set a flag to save or clear the username + password
                UserInfo.remember = remember.state;

                break;

            case "ok":
                if (email)
                {
                    if (UserInfo.remember)
                    {
                        PlayerPrefs.SetString(PlayerPrefsKeys.email, email.Text);
                    }

                    UserInfo.email = email.Text;
                }
                else
                {
                    Debug.LogWarning("e-mail textfield not set in login screen");
                }

                if (pass)
                {
                    // if the password field got edited, the password was NOT hashed
                    if (pass.Text != pass.defaultText)
                    {
                        passIsHashed = false;
                    }

                    // a newly entered password still needs hashing
                    if (!passIsHashed)
                    {
                        hPass = Utility.MD5String(pass.Text);

                        // if we're supposed to, save the hashed password and its length
                        if (UserInfo.remember)
                        {
                            PlayerPrefs.SetString(PlayerPrefsKeys.pass, hPass);
                            PlayerPrefs.SetInt(PlayerPrefsKeys.passLength, pass.Text.Length);
                        }
                    }

                    // Either the cached hash or the fresh one is passed on; the plain text is not
                    // passed to this call.
                    UserInfo.hashedPassword = hPass;

                    DataManager.me.Login(UserInfo.email, UserInfo.hashedPassword);
                }
                else
                {
                    Debug.LogWarning("password textfield not set in login screen");
                }

                if (remember)
                {
                    if (!remember.state)
                    {
                        // Unchecking remember clears email and pass; passLength stays, but
                        // TransitionIn restores a password only when both keys exist.
                        PlayerPrefs.DeleteKey(PlayerPrefsKeys.email);
                        PlayerPrefs.DeleteKey(PlayerPrefsKeys.pass);
                    }
                }

                if (email)
                {
                    if (email.Text != DataManager.me.email)
                    {

                    }
                }

                // The screen switches right after the login call is made.
                GUIController.SwitchScreen(MM_MainScreen.me, true);
                break;
        }
    }

    #endregion
}
