/*
 * Keeps the signed-in user's details in static fields and fills email, hashed password and user id
 * from PlayerPrefs on request. The remember choice is kept only in PlayerPrefs, as 1 or 0.
 */
using UnityEngine;

public static class UserInfo
{
    public static string id = null;
    public static string email = null;
    public static string hashedPassword = null;
    public static string username = null;
    public static bool remember
    {
        set
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.remember, value ? 1 : 0);
        }
        get
        {
            // Reading with no stored key first writes 0, so a missing choice counts as false.
            if (!PlayerPrefs.HasKey(PlayerPrefsKeys.remember))
            {
                PlayerPrefs.SetInt(PlayerPrefsKeys.remember, 0);
            }
            return (PlayerPrefs.GetInt(PlayerPrefsKeys.remember) > 0);
        }
    }
    /// <summary>
    /// Each field is set only if its key exists, so missing keys leave the current values; username
    /// is never loaded here.
    /// </summary>
    internal static void LoadFromPlayerPrefs()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsKeys.email))
        {
            email = PlayerPrefs.GetString(PlayerPrefsKeys.email);
        }
        if (PlayerPrefs.HasKey(PlayerPrefsKeys.pass))
        {
            hashedPassword = PlayerPrefs.GetString(PlayerPrefsKeys.pass);
        }
        if (PlayerPrefs.HasKey(PlayerPrefsKeys.userID))
        {
            id = PlayerPrefs.GetString(PlayerPrefsKeys.userID);
        }
    }
}
