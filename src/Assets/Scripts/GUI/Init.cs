/*
 * Runs once at startup to fill in Global's version, debug mode and platform before other scenes
 * read them. Outside the editor it picks the last entry of Screen.resolutions, then uses Win32
 * calls to change the foreground window's style and move it to screenPosition at the current
 * desktop size. In the editor it turns debug logging on and clears all PlayerPrefs on every
 * launch. Last, an optional text file next to the process can turn debug mode on and replace
 * WebServer.
 */
using System;
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Init : MonoBehaviour
{
    public Rect screenPosition;

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern IntPtr SetWindowLong(IntPtr hwnd, int _nIndex, int dwNewLong);
    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    private static extern IntPtr GetForegroundWindow();

    private const uint SWP_SHOWWINDOW = 0x0040;
    private const int GWL_STYLE = -16;
    private const int WS_BORDER = 1;
    private const int WS_POPUP = 0x800000;

    void Awake()
    {
        Global.MajorVer = 0;
        Global.MinorVer = 11;
        Global.RevisionVer = 0;

        Global.DebugMode = 0;
        bool fullscreen = false;
        Global.ClientType = Global.CLIENT_TYPE_WIN;
        Global.Platform = Global.PLATFORM_WIN;
        //平台和方式的设定
        if (Application.isEditor)
        {
            Global.DebugMode = 1;
        }
        else
        {
            fullscreen = true;
        }
        //屏幕设置
        if (fullscreen)
        {
            Resolution[] resList = Screen.resolutions;
            Screen.SetResolution(resList[resList.Length - 1].width, resList[resList.Length - 1].height, false);
            // Replaces the whole style with WS_BORDER, and SetWindowPos then sizes the window to
            // Screen.currentResolution at screenPosition.
            SetWindowLong(GetForegroundWindow(), GWL_STYLE, WS_BORDER);
            SetWindowPos(GetForegroundWindow(), 0,
                (int)screenPosition.x, (int)screenPosition.y,
                Screen.currentResolution.width, Screen.currentResolution.height, SWP_SHOWWINDOW);
        }
        else
        {
            PlayerPrefs.DeleteAll();
            Debug.Log("======================PlayerPrefs  DeleteAll===================");
        }
        if (File.Exists(Global.DebugFile))
        {
            string content = File.ReadAllText(Global.DebugFile);
            // Plain substring search, case-sensitive, matching anywhere in the file.
            if (content.IndexOf("DEBUGMODE=1") != -1)
            {
                Global.DebugMode = 1;
            }
            int webServer = content.IndexOf("WEBSERVER=");
            if (webServer != -1)
            {
                // Takes the text after the key up to the first line break and trims it, so
                // "WEBSERVER= X \r\nNEXT" gives "X".
                Global.WebServer = content.Substring(webServer + "WEBSERVER=".Length).Split('\r', '\n')[0].Trim();
            }
        }
    }
}
