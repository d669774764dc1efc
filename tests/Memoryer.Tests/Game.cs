using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// the game state is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Memoryer.Tests
{
    /// <summary>
    /// The game as a user runs it: the program's scenes in the player, in this process, from a first scene; each
    /// command is a player command, and Do gives what the player printed since the last call.
    /// </summary>
    public sealed class Game
    {
        private readonly StringWriter output = new StringWriter();
        private int read;

        public Game(string scene)
        {
            // a fresh start: the scripts' static state as the program begins
            foreach (Type type in typeof(Global).Assembly.GetTypes())
            {
                if (type.TypeInitializer != null) { type.TypeInitializer.Invoke(null, null); }
            }
            Player.Out = output;
            Player.Start(Program.Scenes, scene);
        }

        public string Do(params string[] commands)
        {
            foreach (string command in commands) { Player.Command(command); }
            string printed = output.ToString().Substring(read);
            read += printed.Length;
            Assert.DoesNotContain("[exception]", printed);
            return printed;
        }
    }
}
