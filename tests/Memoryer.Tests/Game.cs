using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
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

        // the scripts' static state as the program begins, taken before any of them runs
        private static readonly List<KeyValuePair<FieldInfo, object>> Initial = typeof(Global).Assembly.GetTypes()
            .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(field => !field.IsLiteral && !field.IsInitOnly)
            .Select(field => new KeyValuePair<FieldInfo, object>(field, field.GetValue(null))).ToList();

        public Game(string scene)
        {
            Restart();
            // Out is set before Start so that the first scene's lines are captured too.
            Player.Out = output;
            Player.Start(Program.Scenes, scene);
        }

        // a fresh start of the program: its static state, lists new, as it begins
        public static void Restart()
        {
            foreach (KeyValuePair<FieldInfo, object> field in Initial)
            {
                ICollection list = field.Value as ICollection;
                // A collection is restored as a new copy, so what one test adds never reaches the
                // saved start value. This needs a constructor on the collection's type that takes
                // the old collection.
                field.Key.SetValue(null, list == null ? field.Value : Activator.CreateInstance(list.GetType(), list));
            }
        }

        public string Do(params string[] commands)
        {
            foreach (string command in commands) { Player.Command(command); }
            // read marks what was already returned, so each call gives only the new output.
            string printed = output.ToString().Substring(read);
            read += printed.Length;
            // The player only prints a script's exception; this turns it into a failed test.
            Assert.DoesNotContain("[exception]", printed);
            return printed;
        }

        // a learner logged in through the Login scene, now on Main
        public static Game LogIn(string name, string password)
        {
            Game game = new Game("Login");
            // "wait 0.5" is 25 frames of 0.02 s, so the Login scene's start-up has run before
            // typing.
            game.Do("wait 0.5", "type iName " + name, "type iPwd " + password);
            // The scene switch is made at the end of a frame, so frames must pass after Return.
            Assert.Contains("[scene] Main", game.Do("key Return", "wait 0.2"));
            return game;
        }
    }

    /// <summary>
    /// The learning-service stand-in on a free port with its own copy of the data, and config.txt pointing the game
    /// at it; the game begins as a first install, with no cached tables.
    /// </summary>
    public sealed class Service : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false });
        private readonly LearningService service;
        private readonly string api;

        public readonly string Data = Path.Combine(Path.GetTempPath(), "memoryer-" + Guid.NewGuid());

        public Service()
        {
            Directory.CreateDirectory(Data);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
            {
                File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
            }
            // Port 0 lets the system pick a free port, which is released so the service can bind
            // it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            service = new LearningService(port, Data);
            api = "http://127.0.0.1:" + port + "/api/grammar/";
            File.WriteAllText("config.txt", "DEBUGMODE=1\nWEBSERVER=http://127.0.0.1:" + port + "/api/\n");
            if (Directory.Exists("PersistentData")) { Directory.Delete("PersistentData", true); }
        }

        // a call of the service as the client makes it, for user 1 (student)
        public string Post(string page, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string> { { "id", "1" }, { "pwd", Global.Md5(Global.Md5("123456") + "x7Kp2q") } };
            // fields are name, value pairs; a later pair overrides id or pwd, and an odd count
            // throws.
            for (int i = 0; i < fields.Length; i += 2) { form[fields[i]] = fields[i + 1]; }
            return Client.PostAsync(api + page, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // The service is stopped before its data folder is deleted.
            service.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
