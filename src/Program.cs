using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start, in Unity's place: names each scene and the scripts it holds, in order, and runs the player
/// (the Unity stand-in) from "Login", or from the scene named as first argument.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keys are the names passed to Application.LoadLevel, such as "Main" from Study and Book.
    /// </summary>
    public static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>
    {
        { "Login", new[] { typeof(Init), typeof(Login), typeof(LoginLightAnima) } },
        { "Main", new[] { typeof(global::Main) } },
        { "Book", new[] { typeof(Book) } },
        { "Study", new[] { typeof(Study) } },
        { "User", new[] { typeof(User) } },
        { "Setting", new[] { typeof(Setting) } },
        { "KnowTree", new[] { typeof(KnowTree) } },
        { "Example", new[] { typeof(Assets.SimpleZip.Example) } },
    };

    public static void Main(string[] args)
    {
        // Only the first argument is read, as the starting scene; Console.In is handed to the
        // player as its input.
        Player.Run(Scenes, args.Length > 0 ? args[0] : "Login", Console.In);
    }
}
