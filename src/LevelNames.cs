/*
 * Scene names for loading levels; the main menu one is passed to Application.LoadLevel.
 */
using UnityEngine;

public class LevelNames : MonoBehaviour
{
    public static string networkReset = "NetworkReset";
    public static string mainMenu = "Main Menu";
    public static string loadingLevel = "Loading";
    public static string gameLevel = "TedBrush";
}
