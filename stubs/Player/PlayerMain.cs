// Stand-in for the Unity player: sets the player's paths and the server URL, builds the app's scene
// (SceneLoader), runs the frame loop and reads typed commands (Commands) from stdin or --script.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Player
{
    public static class PlayerMain
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "course" && args[0] != "hub"))
            {
                Console.Error.WriteLine("usage: Player course|hub [--server URL] [--data DIR] [--script FILE] [--set SCENE-LINE]... [game args]");
                return 2;
            }
            string server = "http://127.0.0.1:5080", data = Path.Combine(Directory.GetCurrentDirectory(), "playerdata"), script = null;
            for (int i = 1; i < args.Length - 1; i++)
            {
                if (args[i] == "--server") server = args[++i];
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--script") script = args[++i];
                else if (args[i] == "--set") SceneLoader.Extra.Add(args[++i]);
            }
            GameObject root = Start(args[0], server, data);
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            Commands commands = new Commands(Console.Out);
            commands.Wait(1f);
            string line;
            while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
            {
                if (!commands.Run(line)) break;
            }
            EngineHost.SendApplicationQuit();
            return 0;
        }

        /// <summary>Starts an app ("course" or "hub") as the Unity player would: paths, server, scene.</summary>
        public static GameObject Start(string app, string server, string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            EngineHost.PersistentDataPath = dataDir;
            EngineHost.DataPath = Path.Combine(dataDir, app + "_Data");
            GeneralData.URL_HEADER = server.TrimEnd('/');
            EngineHost.RunRuntimeInitializers(typeof(GeneralData).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            GameObject root = SceneLoader.Build(app);
            EngineHost.RunRuntimeInitializers(typeof(GeneralData).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
            return root;
        }
    }
}
