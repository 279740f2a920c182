/*
 * Writes a message to the Unity console wrapped in a rich-text color tag picked from a small set
 * of color names.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomDebug : MonoBehaviour
{

    static Dictionary<string, int> _dic = null;

    public static void DebugLog(string str, string color="white")
    {
        string check = "<color=white>";

        // A color not matched below, including a null color, keeps the white tag set above;
        // matching is case-sensitive, so "Red" also gives white.
        switch (color)
        {
            case "red":
                check = "<color=red>";
                break;

            case "yellow":
                check = "<color=yellow>";
                break;

            case "cyan":
                check = "<color=cyan>";
                break;

            case "green":
                check = "<color=green>";
                break;

            case "blue":
                check = "<color=blue>";
                 break;

            case "gray":
                check = "<color=gray>";
                break;

            case "magenta":
                check = "<color=magenta>";
                break;

            case "black":
                check = "<color=magenta>";
                break;
        }
        
        
        // For example, DebugLog("hit", "red") logs <color=red>hit</color>, which the console shows
        // in red.
        UnityEngine.Debug.Log( check+ str + "</color>");
    }
}
