// Stands in for the game's server: an in-memory ASP.NET Core minimal API answering every endpoint the
// game calls under GeneralData.URL_HEADER (registration and PIN, session, questions, scores and
// leaderboards, progress, stats, pass/fail, device reset, nudges, ping, media and course files).
// Options: --data-dir DIR (default: src/Data of the repo), --courses m1[=Name],m2 (default: any course
// mnemonic is accepted), --course-start m1=2030-01-01,m2=+90 (+N = N minutes after start-up),
// --email-domains a.com,b.com (default: any valid e-mail address).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace GameServer
{
    public sealed class ServerApp
    {
        class Course { public string Mnemonic, Name; public DateTime Start; }
        class Player { public string Email, Name, Pin; public List<Reg> Regs = new List<Reg>(); }
        class Reg
        {
            public string PublicId, LicenceCode, RapidCode, Avatar, Session, Progress, Timezone, NudgeNext;
            public Player Player; public Course Course; public DateTime Due;
            public bool Confirmed, Complete, Passed; public string LastCompleted = "";
            public string ResetId; public string[] ResetTypes; public HashSet<string> ResetDone = new HashSet<string>();
            public List<Dictionary<string, string>> Log = new List<Dictionary<string, string>>();
        }
        class Score { public int Value, Stars; public long Ms; public bool Ninja; }

        readonly object gate = new object();
        Dictionary<string, Course> courses;
        bool openCatalogue;
        string[] emailDomains;
        Dictionary<string, DateTime> startDates;
        Dictionary<string, Player> players;
        Dictionary<string, Reg> regs;
        Dictionary<string, Dictionary<string, Score>> boards; // "mnemonic|table" -> public_id -> score
        int uploadedVersion;
        string dataDir;

        static readonly List<ServerApp> running = new List<ServerApp>(); // one per server started in this process

        static ServerApp Holding(Func<ServerApp, bool> has)
        {
            lock (running) return running.LastOrDefault(s => { lock (s.gate) return has(s); });
        }

        /// <summary>The PIN last mailed to this e-mail address (what the player reads in the mail).</summary>
        public static string LastPin(string email)
        {
            var key = email.Trim().ToLowerInvariant();
            var s = Holding(x => x.players.ContainsKey(key));
            if (s == null) return null;
            lock (s.gate) return s.players[key].Pin;
        }

        /// <summary>Asks the player's devices to reset (an operator's action); returns the notification id.</summary>
        public static string RequestReset(string publicId, params string[] resetTypes)
        {
            var s = Holding(x => x.regs.ContainsKey(publicId));
            lock (s.gate)
            {
                var r = s.regs[publicId];
                r.ResetId = Guid.NewGuid().ToString("N"); r.ResetTypes = resetTypes; r.ResetDone.Clear();
                return r.ResetId;
            }
        }

        /// <summary>The records of one kind ("/video_stats", "/stats"...) the game sent for this e-mail's registrations.</summary>
        public static List<Dictionary<string, string>> Records(string email, string kind)
        {
            var key = email.Trim().ToLowerInvariant();
            var s = Holding(x => x.players.ContainsKey(key));
            if (s == null) return new List<Dictionary<string, string>>();
            lock (s.gate) return s.players[key].Regs.SelectMany(r => r.Log).Where(l => l["kind"] == kind).ToList();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var server = new ServerApp();
            server.Reset(builder.Configuration);
            server.Map(app);
            lock (running) running.Add(server);
            app.Lifetime.ApplicationStopped.Register(() => { lock (running) running.Remove(server); });
            return app;
        }

        void Map(WebApplication app)
        {
            app.MapGet("/ping", () => J(new { pong = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() }));
            app.MapPost("/player_registrations", async (HttpRequest q) => Register(await Fields(q), Base(q.HttpContext)));
            app.MapPut("/player_registrations/{id}", async (HttpContext c, string id) => Verify(id, await Fields(c.Request)));
            app.MapMethods("/player_verify", new[] { "PUT", "POST" }, async (HttpRequest q) => { var f = await Fields(q); return Verify(f.GetValueOrDefault("public_id"), f); });

            // A registration starts with an empty session, so a new player's first start gets "{}".
            app.MapGet("/session/{id}", (string id) => WithReg(id, r => Results.Text(r.Session ?? "{}", "application/json")));
            app.MapPut("/session/{id}", async (HttpContext c, string id) => { var f = await Fields(c.Request); return WithReg(id, r => { r.Session = f.GetValueOrDefault("session"); return Ok(); }); });

            app.MapGet("/questions/version/{id}", (string id) => WithReg(id, r => VersionInfo(r.Course)));
            app.MapGet("/questions/{id}", (HttpContext c, string id) => WithReg(id, r => Questions(r.Course, c.Request.Query["version"], Base(c))));
            app.MapPut("/questions/{dataId}/{id}", async (HttpContext c, string dataId, string id) => { var f = await Fields(c.Request); return WithReg(id, r => Upload(r, dataId, f)); });
            app.MapGet("/nudges/questions/version/{id}", (string id) => WithReg(id, r => NudgeVersions(r.Course)));

            app.MapPut("/scores", async (HttpRequest q) => PostScore(await Fields(q), "0"));
            app.MapPut("/topic_scores", async (HttpRequest q) => { var f = await Fields(q); return PostScore(f, "t" + f.GetValueOrDefault("topic_id")); });
            app.MapPut("/nudges/scores", async (HttpRequest q) => { var f = await Fields(q); return PostScore(f, "n" + f.GetValueOrDefault("table")); });
            app.MapGet("/scores/{id?}", (HttpContext c, string id) => Board(c, "0", id));
            app.MapGet("/topic_scores/{topic?}/{id?}", (HttpContext c, string topic, string id) => Board(c, "t" + (topic ?? c.Request.Query["topic_id"]), id));
            app.MapGet("/nudges/scores/{table?}/{id?}", (HttpContext c, string table, string id) => Board(c, "n" + (table ?? c.Request.Query["table"]), id));

            app.MapGet("/progress/{id}", (string id) => { lock (gate) return regs.TryGetValue(id, out var r) ? Results.Text(r.Progress ?? ComputedProgress(r), "application/json") : Err(404, "Unknown player"); });
            // The survey posts its progress with day 0: what is handed back carries the registration's due day, as ComputedProgress does.
            app.MapPost("/progress/{id}", async (HttpContext c, string id) => { var f = await Fields(c.Request); return WithReg(id, r => { var p = JsonNode.Parse(f.GetValueOrDefault("progress")); p["day"] = r.Due.ToLocalTime().Ticks; r.Progress = p.ToJsonString(); return Ok(); }); });

            // Records the game sends for reporting: kept with the registration, answered 201.
            foreach (var path in new[] { "/stats", "/video_stats", "/minigame_stats", "/contact", "/user_messages" })
                app.MapPost(path, async (HttpRequest q) => Record(path, await Fields(q)));
            app.MapGet("/user_messages/{id}", (string id) => WithReg(id, r => J(new { messages = r.Log.Where(l => l["kind"] == "/contact" || l["kind"] == "/user_messages") })));
            app.MapPost("/timezone", async (HttpRequest q) => { var f = await Fields(q); return WithPlayer(f, r => { r.Timezone = f.GetValueOrDefault("timezoneoffset_minutes"); return Ok(); }); });
            app.MapPost("/avatars", async (HttpRequest q) => { var f = await Fields(q); return WithPlayer(f, r => { r.Avatar = f.GetValueOrDefault("avatar_name"); return Ok(); }); });
            app.MapPost("/player/onesignal_registration", async (HttpRequest q) => { var f = await Fields(q); return WithPlayer(f, r => string.IsNullOrEmpty(f.GetValueOrDefault("onesignal_user_id")) ? Err(406, "onesignal_user_id missing") : Store(r, "onesignal", f)); });
            app.MapPost("/nudges/session/{id}", async (HttpContext c, string id) => { var f = await Fields(c.Request); return WithReg(id, r => { r.NudgeNext = Bool(f.GetValueOrDefault("notify")) ? f.GetValueOrDefault("date_of_next_nudge") : null; return Store(r, "nudge_session", f); }); });

            app.MapPost("/player_registration_results", async (HttpRequest q) => { var f = await Fields(q); return WithPlayer(f, r => PassFail(r, f)); });
            app.MapGet("/player_registration_results/{id}", (string id) => WithReg(id, r => J(new { course_complete = r.Complete, course_passed = r.Passed, last_completed_at = r.LastCompleted })));

            app.MapGet("/device_reset/{id}/{uid}", (string id, string uid) => WithReg(id, r => r.ResetId == null || r.ResetDone.Contains(uid) ? Results.NoContent() : J(new { notification_id = r.ResetId, reset = r.ResetTypes })));
            app.MapPut("/device_reset/{id}/{uid}", async (HttpContext c, string id, string uid) => { var f = await Fields(c.Request); return WithReg(id, r => { if (r.ResetId == null || f.GetValueOrDefault("notification_id") != r.ResetId) return Err(404, "Unknown notification"); r.ResetDone.Add(uid); return Ok(); }); });
            app.MapMethods("/clearReset/{id}/{uid?}", new[] { "PUT", "POST" }, (string id, string uid) => WithReg(id, r => { r.ResetId = null; r.ResetTypes = null; r.ResetDone.Clear(); return Ok(); }));

            app.MapMethods("/media/{**path}", new[] { "GET", "HEAD" }, (string path) => DataFile("media", path));
            app.MapMethods("/files/{**path}", new[] { "GET", "HEAD" }, (string path) => DataFile("files", path));
        }

        void Reset(IConfiguration cfg)
        {
            players = new Dictionary<string, Player>(); regs = new Dictionary<string, Reg>();
            boards = new Dictionary<string, Dictionary<string, Score>>(); uploadedVersion = 0;
            dataDir = cfg["data-dir"] ?? FindDataDir();
            emailDomains = List(cfg["email-domains"]).Select(d => d.ToLowerInvariant()).ToArray();
            startDates = new Dictionary<string, DateTime>();
            foreach (var s in List(cfg["course-start"]))
            {
                var kv = s.Split('=', 2);
                startDates[kv[0]] = kv[1].StartsWith("+") ? DateTime.UtcNow.AddMinutes(double.Parse(kv[1].Substring(1), CultureInfo.InvariantCulture))
                    : DateTime.Parse(kv[1], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal);
            }
            courses = new Dictionary<string, Course>();
            foreach (var s in List(cfg["courses"])) { var kv = s.Split('=', 2); AddCourse(kv[0], kv.Length > 1 ? kv[1] : null); }
            openCatalogue = courses.Count == 0;
        }

        Course AddCourse(string mnemonic, string name) =>
            courses[mnemonic] = new Course { Mnemonic = mnemonic, Name = name ?? mnemonic, Start = startDates.TryGetValue(mnemonic, out var d) ? d : DateTime.MinValue };

        static string[] List(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        static string FindDataDir()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "src", "Data"))) return Path.Combine(d.FullName, "src", "Data");
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Data");
        }

        // ---- registration and PIN ----

        IResult Register(Dictionary<string, string> f, string baseUrl)
        {
            string email = (f.GetValueOrDefault("email") ?? "").Trim().ToLowerInvariant();
            string mnemonic = f.GetValueOrDefault("course_mnemonic");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return Err(406, "The e-mail address \"" + email + "\" is not valid.");
            if (emailDomains.Length > 0 && !emailDomains.Contains(email.Split('@')[1]))
                return Err(406, "The e-mail address " + email + " is not registered for any course.");
            lock (gate)
            {
                if (!string.IsNullOrEmpty(mnemonic) && !courses.ContainsKey(mnemonic))
                {
                    if (!openCatalogue) return Err(403, "There is no course called " + mnemonic + ".");
                    AddCourse(mnemonic, null);
                }
                if (!players.TryGetValue(email, out var p))
                    players[email] = p = new Player { Email = email, Name = NameFromEmail(email) };
                bool created = false;
                foreach (var course in courses.Values.Where(c => !openCatalogue || c.Mnemonic == mnemonic))
                    if (!p.Regs.Any(r => r.Course == course))
                    {
                        var r = new Reg { PublicId = Guid.NewGuid().ToString("N"), Player = p, Course = course, LicenceCode = Code(8), RapidCode = Code(6) };
                        r.Due = (course.Start > DateTime.UtcNow ? course.Start : DateTime.UtcNow).AddDays(30);
                        p.Regs.Add(r); regs[r.PublicId] = r; created = true;
                    }
                if (p.Regs.Count == 0) return Err(406, "The e-mail address " + email + " is not registered for any course.");
                var targets = p.Regs.Where(r => string.IsNullOrEmpty(mnemonic) || r.Course.Mnemonic == mnemonic).ToList();
                if (targets.All(r => r.Course.Start > DateTime.UtcNow))
                    return J(new { error = "The course has not started yet.", course_starts_in = Math.Ceiling(targets.Min(r => (r.Course.Start - DateTime.UtcNow).TotalMinutes)) }, 202);
                if (p.Pin == null || f.GetValueOrDefault("send_pin_confirm") == "true")
                    p.Pin = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                if (f.GetValueOrDefault("suppress_pin_confirm") != "true")
                    Console.WriteLine("[mail to " + email + "] Your sign-in PIN is " + p.Pin);
                var main = targets.FirstOrDefault(r => r.Course.Start <= DateTime.UtcNow) ?? targets[0];
                return J(new
                {
                    status = "ok",
                    player_name = p.Name,
                    licence_expiry = Iso(DateTime.UtcNow.AddDays(365)),
                    player_registration = RegJson(main),
                    player_registrations = p.Regs.Select(RegJson),
                    hub_download_url = baseUrl + "/files/"
                }, created ? 201 : 200);
            }
        }

        IResult Verify(string id, Dictionary<string, string> f)
        {
            lock (gate)
            {
                if (id == null || !regs.TryGetValue(id, out var r)) return Err(404, "Unknown registration");
                if (r.Player.Pin == null || f.GetValueOrDefault("confirmation_code_response")?.Trim() != r.Player.Pin)
                    return Err(406, "The PIN is not correct.");
                r.Confirmed = true;
                return J(new { status = "ok", player_name = r.Player.Name, player_registration = RegJson(r) }, 201);
            }
        }

        static object RegJson(Reg r) => new
        {
            public_id = r.PublicId, licence_code = r.LicenceCode, rapid_response_code = r.RapidCode, target_completed_at = Iso(r.Due),
            course = new { name = r.Course.Name, mnemonic = r.Course.Mnemonic, icon_colour = "#" + (r.Course.Mnemonic.Aggregate(0x2468AC, (h, ch) => h * 31 + ch) & 0xFFFFFF).ToString("X6") }
        };

        static string NameFromEmail(string email) =>
            string.Join(" ", email.Split('@')[0].Split('.', '_', '-').Where(s => s.Length > 0).Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));

        static string Code(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]));

        static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        // ---- questions ----

        string QuestionsText(Course c)
        {
            var path = Path.Combine(dataDir, "questions_" + c.Mnemonic + ".json");
            if (!File.Exists(path)) path = Path.Combine(dataDir, "questions.json");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        JsonElement? Root(Course c)
        {
            var text = QuestionsText(c);
            if (text == null) return null;
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.Clone();
        }

        static int Int(JsonElement? e, string name) =>
            e.HasValue && e.Value.ValueKind == JsonValueKind.Object && e.Value.TryGetProperty(name, out var v) && v.TryGetInt32(out var i) ? i : 0;

        static string Str(JsonElement? e, string name, string def) =>
            e.HasValue && e.Value.ValueKind == JsonValueKind.Object && e.Value.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def;

        IResult VersionInfo(Course c)
        {
            var root = Root(c);
            if (root == null) return Err(404, "No questions for " + c.Mnemonic);
            return J(new { version = Int(root, "version"), score_version = Int(root, "score_version"), min_app_version = Str(root, "min_app_version", "000.000.000"), date = Str(root, "date", "") });
        }

        IResult Questions(Course c, string clientVersion, string baseUrl)
        {
            var text = QuestionsText(c);
            if (text == null) return Err(404, "No questions for " + c.Mnemonic);
            if (int.TryParse(clientVersion, out var v) && v >= Int(Root(c), "version")) return Results.NoContent();
            return Results.Text(text.Replace("http://127.0.0.1:5080", baseUrl), "application/json");
        }

        IResult Upload(Reg r, string dataId, Dictionary<string, string> f)
        {
            if (f.GetValueOrDefault("question[id]") != dataId || string.IsNullOrEmpty(f.GetValueOrDefault("question[quiz]")))
                return Err(406, "question[id] and question[quiz] are required");
            uploadedVersion = Math.Max(uploadedVersion, Int(Root(r.Course), "version")) + 1;
            Store(r, "question_upload", f);  // kept inactive, as the game asks: served questions do not change
            return J(new { status = "ok", version = uploadedVersion });
        }

        IResult NudgeVersions(Course c)
        {
            var root = Root(c);
            var list = new List<object>();
            if (root.HasValue && root.Value.TryGetProperty("nudges_questions", out var nq) && nq.ValueKind == JsonValueKind.Array)
                foreach (var n in nq.EnumerateArray())
                    list.Add(new { id = n.TryGetProperty("id", out var id) ? id.ToString() : "", version = Int(n, "version") });
            return J(new { nudges_versions = list });
        }

        // ---- scores and leaderboards ----

        IResult PostScore(Dictionary<string, string> f, string table) => WithPlayer(f, r =>
        {
            if (!int.TryParse(f.GetValueOrDefault("score"), out var score)) return Err(406, "score missing");
            var board = BoardOf(r.Course, table);
            int.TryParse(f.GetValueOrDefault("star_count") ?? f.GetValueOrDefault("stars"), out var stars);
            long.TryParse(f.GetValueOrDefault("app_duration"), out var ms);
            board[r.PublicId] = new Score { Value = score, Stars = stars, Ms = ms, Ninja = Bool(f.GetValueOrDefault("ninja")) };
            if (f.TryGetValue("topic_stats", out var ts)) Store(r, "topic_stats", f);
            return J(new { status = "ok", rank = Ranked(board).FindIndex(e => e.Key == r.PublicId) + 1 });
        });

        Dictionary<string, Score> BoardOf(Course c, string table)
        {
            var key = c.Mnemonic + "|" + table;
            if (!boards.TryGetValue(key, out var b)) boards[key] = b = new Dictionary<string, Score>();
            return b;
        }

        static List<KeyValuePair<string, Score>> Ranked(Dictionary<string, Score> b) =>
            b.OrderByDescending(e => e.Value.Value).ThenBy(e => e.Value.Ms).ToList();

        IResult Board(HttpContext c, string table, string id)
        {
            id ??= c.Request.Query["public_id"];
            int count = int.TryParse(c.Request.Query["count"], out var n) ? n : 100;
            return WithReg(id, me =>
            {
                var ranked = Ranked(BoardOf(me.Course, table));
                var shown = ranked.Select((e, i) => (e, i)).Where(x => x.i < count || x.e.Key == me.PublicId).Select(x => new
                {
                    public_id = x.e.Key, name = regs[x.e.Key].Player.Name, avatarName = regs[x.e.Key].Avatar ?? "", rank = x.i + 1,
                    score = x.e.Value.Value, stars = x.e.Value.Stars, timeInSeconds = x.e.Value.Ms / 1000f, ninja = x.e.Value.Ninja
                });
                return J(new { table, scores = shown });
            });
        }

        // ---- progress, pass/fail, records ----

        string ComputedProgress(Reg r)
        {
            var m = r.Course.Mnemonic;
            string type = m == "nudges" ? "NUDGE" : m == "pulse" ? "PULSE_SURVEY" : m.EndsWith("_primer") ? "PRIMER" : "CORE";
            int topics = 0;
            var root = Root(r.Course);
            if (root.HasValue && root.Value.TryGetProperty("quiz", out var q) && q.ValueKind == JsonValueKind.Object && q.TryGetProperty("topic", out var t) && t.ValueKind == JsonValueKind.Array)
                topics = t.GetArrayLength();
            int done = boards.Count(b => b.Key.StartsWith(m + "|t") && b.Value.ContainsKey(r.PublicId));
            // A finished course ranks by its total (posted at the course's end); one in progress by the sum of its topic scores so far.
            var total = Ranked(r.Complete ? BoardOf(r.Course, "0") : boards.Where(b => b.Key.StartsWith(m + "|t")).SelectMany(b => b.Value).GroupBy(e => e.Key)
                .ToDictionary(g => g.Key, g => new Score { Value = g.Sum(e => e.Value.Value), Ms = g.Sum(e => e.Value.Ms) }));
            int rank = total.FindIndex(e => e.Key == r.PublicId) + 1;
            string status = r.Complete ? (r.Passed ? "passed" : "failed") : (done > 0 || rank > 0 || r.Session != null) ? "inProgress" : "notStarted";
            long day = r.Due.ToLocalTime().Ticks;
            if (type == "NUDGE") day = DateTime.TryParse(r.NudgeNext, out var next) ? next.Ticks : 0;
            return JsonSerializer.Serialize(new
            {
                mnemonic = m, appType = type, progress = r.Passed ? 100 : topics > 0 ? Math.Min(100, done * 100 / topics) : 0,
                score = rank > 0 ? total[rank - 1].Value.Value : 0, ranking = rank, status, day
            });
        }

        IResult PassFail(Reg r, Dictionary<string, string> f)
        {
            if (!f.ContainsKey("passed")) return Err(406, "passed missing");
            r.Complete = true;
            r.Passed |= Bool(f["passed"]);
            r.LastCompleted = Iso(DateTime.UtcNow);
            Store(r, "result", f);
            return Ok();
        }

        IResult Record(string kind, Dictionary<string, string> f)
        {
            lock (gate)
            {
                var id = f.GetValueOrDefault("public_id");
                Reg r = id != null && regs.TryGetValue(id, out var x) && x.Confirmed ? x : null;
                if (r == null && (kind != "/contact" && kind != "/user_messages")) return Err(401, "You are not signed in.");
                if (f.Count == 0) return Err(406, "Nothing sent");
                f["kind"] = kind;
                f["received_at"] = Iso(DateTime.UtcNow);
                r?.Log.Add(f);
                if (kind == "/contact" || kind == "/user_messages") Console.WriteLine("[" + kind + "] " + string.Join(", ", f.Where(kv => kv.Key != "kind").Select(kv => kv.Key + "=" + kv.Value)));
                return J(new { status = "ok" }, 201);
            }
        }

        static IResult Store(Reg r, string kind, Dictionary<string, string> f)
        {
            r.Log.Add(new Dictionary<string, string>(f) { ["kind"] = kind, ["received_at"] = Iso(DateTime.UtcNow) });
            return Ok();
        }

        IResult DataFile(string folder, string path)
        {
            var root = Path.GetFullPath(Path.Combine(dataDir, folder));
            var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full)) return Results.NotFound();
            return Results.File(full, "application/octet-stream");
        }

        // ---- helpers ----

        IResult WithReg(string id, Func<Reg, IResult> f)
        {
            lock (gate)
                return id != null && regs.TryGetValue(id, out var r) && r.Confirmed ? f(r) : Err(401, "You are not signed in.");
        }

        IResult WithPlayer(Dictionary<string, string> fields, Func<Reg, IResult> f) => WithReg(fields.GetValueOrDefault("public_id"), f);

        static bool Bool(string s) => string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);

        static IResult Ok() => J(new { status = "ok" });

        static IResult Err(int code, string error) => J(new { status = "fail", error, code = code.ToString() }, code);

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult J(object o, int code = 200) => Results.Text(JsonSerializer.Serialize(o, json), "application/json", statusCode: code);

        static string Base(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

        /// <summary>The request's fields: query string, then the body as a form (url-encoded or
        /// multipart, whatever Content-Type the game declared) or a JSON object.</summary>
        static async Task<Dictionary<string, string>> Fields(HttpRequest req)
        {
            var f = new Dictionary<string, string>();
            foreach (var q in req.Query) f[q.Key] = q.Value.ToString();
            if (req.HasFormContentType)
            {
                foreach (var kv in await req.ReadFormAsync()) f[kv.Key] = kv.Value.ToString();
                return f;
            }
            var ms = new MemoryStream();
            await req.Body.CopyToAsync(ms);
            var body = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            if (body.TrimStart().StartsWith("{"))
            {
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    foreach (var p in doc.RootElement.EnumerateObject())
                        f[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                }
                catch (JsonException) { }
            }
            else if (body.StartsWith("--"))
            {
                ms.Position = 0;
                var reader = new MultipartReader(body.Substring(2, body.IndexOf('\r') - 2), ms);
                for (var s = await reader.ReadNextSectionAsync(); s != null; s = await reader.ReadNextSectionAsync())
                    if (ContentDispositionHeaderValue.TryParse(s.ContentDisposition, out var cd))
                        f[HeaderUtilities.RemoveQuotes(cd.Name).Value] = await new StreamReader(s.Body).ReadToEndAsync();
            }
            else
                foreach (var kv in QueryHelpers.ParseQuery(body)) f[kv.Key] = kv.Value.ToString();
            return f;
        }
    }

    public static class Program
    {
        public static void Main(string[] args) => ServerApp.Build(args).Run();
    }
}
