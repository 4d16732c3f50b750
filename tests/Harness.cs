using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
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
        int showsAsked, showsLogged;
        bool logEnded;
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
            // A thread of its own reads the log; the empty line that each show writes to it is counted, not kept.
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardError.ReadLine()) != null)
                    lock (log) { if (line.Length > 0) log.AppendLine(line); else { showsLogged++; Monitor.PulseAll(log); } }
                lock (log) { logEnded = true; Monitor.PulseAll(log); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Runs the commands (one a line), then `show`, and gives back what show printed, once Log holds
        /// all that was logged before it.</summary>
        public string Do(string commands)
        {
            process.StandardInput.Write(commands.Replace("\r", "") + "\nshow\n");
            process.StandardInput.Flush();
            StringBuilder screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line.Length > 0) screen.AppendLine(line);
            lock (log) { showsAsked++; while (showsLogged < showsAsked && !logEnded) Monitor.Wait(log); }
            return screen.ToString();
        }

        public void Dispose()
        {
            try { process.StandardInput.Write("quit\n"); process.StandardInput.Close(); } catch (IOException) { }
            if (!process.WaitForExit(20000)) process.Kill(true);
            process.Dispose();
        }
    }

    /// <summary>A port that passes connections on to the server: Hold closes them and keeps new ones unanswered, Pass passes them on again;
    /// a connection that sends the Refuse text is closed, and one that sends the Stall text is left unanswered.</summary>
    public sealed class Relay : IDisposable
    {
        readonly int target;
        readonly List<TcpClient> open = new List<TcpClient>();
        readonly TcpListener listener;
        bool holding;
        public string Refuse, Stall;
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public Relay(string serverUrl)
        {
            target = new Uri(serverUrl).Port;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Accept();
        }

        async void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    lock (open) open.Add(client);
                    if (holding) continue;
                    TcpClient server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, target);
                    lock (open) open.Add(server);
                    _ = server.GetStream().CopyToAsync(client.GetStream()).ContinueWith(_ => client.Dispose());
                    _ = Pump(client, server);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        }

        async Task Pump(TcpClient from, TcpClient to)
        {
            byte[] buffer = new byte[65536];
            int n;
            try
            {
                while ((n = await from.GetStream().ReadAsync(buffer)) > 0)
                {
                    string text = Encoding.ASCII.GetString(buffer, 0, n);
                    if (Refuse != null && text.Contains(Refuse)) break;
                    if (Stall == null || !text.Contains(Stall)) await to.GetStream().WriteAsync(buffer.AsMemory(0, n));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            to.Dispose();
            from.Dispose();
        }

        public void Hold()
        {
            holding = true;
            lock (open) { open.ForEach(c => c.Dispose()); open.Clear(); }
        }

        public void Pass() => holding = false;

        public void Dispose()
        {
            listener.Stop();
            Hold();
        }
    }
}
