using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The server stand-in, started in-process on a free 127.0.0.1 port.</summary>
    public sealed class Server : IDisposable
    {
        readonly WebApplication app;
        public string Url { get; }

        public Server(params string[] options)
        {
            app = GameServer.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(options).ToArray());
            app.StartAsync().GetAwaiter().GetResult();
            Url = app.Urls.First();
        }

        /// <summary>Registers the e-mail for a course as the hub would, and gives back the PIN the server mailed.</summary>
        public string Register(string email, string mnemonic)
        {
            using HttpClient http = new HttpClient();
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email }, { "course_mnemonic", mnemonic } });
            http.PostAsync(Url + "/player_registrations", form).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            return GameServer.ServerApp.LastPin(email);
        }

        /// <summary>A copy of the app's data directory (less the files named) for a server's --data-dir.</summary>
        public static string DataCopy(params string[] leftOut)
        {
            string from = Path.Combine(AppContext.BaseDirectory, "Data"), dir = Player.NewDataDir();
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (!leftOut.Contains(Path.GetFileName(file))) File.Copy(file, to);
            }
            return dir;
        }

        public string Get(string path)
        {
            using HttpClient http = new HttpClient();
            return http.GetStringAsync(Url + path).GetAwaiter().GetResult();
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>An app running in the Player (its own process, as a player starts it), driven by typed commands.</summary>
    public sealed class Player : IDisposable
    {
        readonly Process process;
        readonly StringBuilder log = new StringBuilder();
        public string DataDir { get; }
        public string Log { get { lock (log) return log.ToString(); } }

        public static string NewDataDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public Player(string app, string server, string dataDir = null, params string[] gameArgs)
        {
            DataDir = dataDir ?? NewDataDir();
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Player.dll"), app, "--server", server, "--data", DataDir }.Concat(gameArgs))
                info.ArgumentList.Add(a);
            process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            process.BeginErrorReadLine();
        }

        /// <summary>Runs the commands (one a line), then `show`, and gives back what show printed.</summary>
        public string Do(string commands)
        {
            process.StandardInput.Write(commands.Replace("\r", "") + "\nshow\n");
            process.StandardInput.Flush();
            StringBuilder screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line.Length > 0) screen.AppendLine(line);
            return screen.ToString();
        }

        public void Dispose()
        {
            try { process.StandardInput.Write("quit\n"); process.StandardInput.Close(); } catch (IOException) { }
            if (!process.WaitForExit(20000)) process.Kill(true);
            process.Dispose();
        }
    }
}
