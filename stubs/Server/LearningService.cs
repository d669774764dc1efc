// The learning-service stand-in (not the real service, which can't be had): a small working replacement for what the
// client calls, on HttpListener bound to 127.0.0.1. It answers version.php, userinfo.php, userstudy.php and
// userconfig.php with JSON, and serves the five data tables and the welcome image from its data folder. Logins,
// study records and settings are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public sealed class LearningService : IDisposable
{
    // the newest client version: an older client is told so, and goes on
    private const string NewestVersion = "0.11.0";
    private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly HttpListener listener = new HttpListener();
    private readonly string data;
    private readonly string api;
    private readonly List<JsonObject> users;
    private readonly HashSet<int> online = new HashSet<int>();
    private readonly Dictionary<int, SortedSet<DateTime>> loginDays = new Dictionary<int, SortedSet<DateTime>>();
    private readonly Dictionary<string, JsonObject> records = new Dictionary<string, JsonObject>();

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        using (LearningService service = new LearningService(port, Path.Combine(AppContext.BaseDirectory, "data")))
        {
            Console.WriteLine("learning service stand-in at " + service.api);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public LearningService(int port, string dataFolder)
    {
        data = dataFolder;
        api = "http://127.0.0.1:" + port + "/api/";
        users = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "users.json"))).AsArray().Select(u => u.AsObject()).ToList();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose() { listener.Close(); }

    // one request at a time
    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            byte[] body = Answer(context.Request);
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.OutputStream.Write(body ?? new byte[0]);
            context.Response.Close();
        }
    }

    private byte[] Answer(HttpListenerRequest request)
    {
        string name = Path.GetFileName(request.Url.AbsolutePath);
        if (name == "welcome.png") { return File.ReadAllBytes(Path.Combine(data, name)); }
        if (name.StartsWith("g_") && name.EndsWith(".dat")) { return Table(name.Substring(2, name.Length - 6)); }
        NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
        JsonObject answer = name == "version.php" ? CheckVersion(form)
            : name == "userinfo.php" ? UserInfo(form)
            : name == "userstudy.php" ? UserStudy(form)
            : name == "userconfig.php" ? UserConfig(form) : null;
        return answer == null ? null : Encoding.UTF8.GetBytes(answer.ToJsonString(Json));
    }

    // a table: its rows joined by "\r\n", zlib-compressed, in base64
    private byte[] Table(string table)
    {
        string file = Path.Combine(data, table + ".txt");
        if (!File.Exists(file)) { return null; }
        byte[] rows = Encoding.UTF8.GetBytes(string.Join("\r\n", File.ReadAllLines(file).Where(l => l.Trim() != string.Empty)));
        MemoryStream compressed = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal)) { zlib.Write(rows); }
        return Encoding.ASCII.GetBytes(Convert.ToBase64String(compressed.ToArray()));
    }

    // a table's last change, in Unix seconds
    private long Changed(string table)
    {
        return new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(data, table + ".txt"))).ToUnixTimeSeconds();
    }

    private JsonObject CheckVersion(NameValueCollection form)
    {
        int major, minor, revision;
        if (form["act"] != "check" || form["platform"] == null || form["soft"] == null
            || !int.TryParse(form["major"], out major) || !int.TryParse(form["minor"], out minor) || !int.TryParse(form["revision"], out revision))
        {
            return Error(-2);
        }
        bool older = new Version(major, minor, revision) < Version.Parse(NewestVersion);
        return new JsonObject
        {
            ["error"] = older ? 1 : 0,
            ["info"] = older ? "新版本 " + NewestVersion + " 已经发布，请在退出之后下载" : string.Empty,
            ["server"] = api + "grammar/",
            ["data_server"] = api + "grammar/",
            ["voice_server"] = api + "voice/",
            ["welcome"] = api + "welcome.png",
            ["update"] = 0,
            ["question_time"] = Changed("question"),
            ["point_time"] = Changed("point"),
            ["questionpoint_time"] = Changed("qpoint"),
            ["lesson_time"] = Changed("lesson"),
            ["book_time"] = Changed("book"),
        };
    }

    private JsonObject UserInfo(NameValueCollection form)
    {
        if (form["act"] == "check")
        {
            // the client sends the name URL-escaped
            JsonObject user = users.FirstOrDefault(u => (string)u["name"] == Uri.UnescapeDataString(form["name"] ?? string.Empty));
            if (user == null) { return Error(-3); }
            int id = (int)user["id"];
            SortedSet<DateTime> days = LoginDays(id);
            return new JsonObject
            {
                ["error"] = 0,
                ["id"] = id,
                ["salt"] = (string)user["salt"],
                ["phone"] = user["profile"]["phone"].DeepClone(),
                ["firstlogin"] = days.Count == 0 ? 1 : 0,
                ["online"] = online.Contains(id) ? 1 : 0,
                ["server"] = api + "grammar/",
                ["voice_server"] = api + "voice/",
                ["active_time"] = (days.Count == 0 ? DateTime.Now : days.Max).ToString(TimeFormat),
            };
        }
        JsonObject me = Authorized(form);
        if (me == null) { return Error(-4); }
        int myId = (int)me["id"];
        if (form["act"] == "logout")
        {
            online.Remove(myId);
            return Error(0);
        }
        if (form["act"] != "login") { return Error(-2); }
        SortedSet<DateTime> logins = LoginDays(myId);
        logins.Add(DateTime.Today);
        online.Add(myId);
        int continuous = 0;
        while (logins.Contains(DateTime.Today.AddDays(-continuous))) { continuous++; }
        JsonObject answer = me["profile"].DeepClone().AsObject();
        answer["error"] = 0;
        answer["server_time"] = DateTime.Now.ToString(TimeFormat);
        answer["first_login"] = logins.Min.ToString(TimeFormat);
        answer["continuous_logindays"] = continuous;
        answer["login_point"] = logins.Count * 10;
        answer["book_list"] = me["book_list"].DeepClone();
        answer["book_id"] = me["book_id"].DeepClone();
        answer["is_enable_sound"] = me["is_enable_sound"].DeepClone();
        return answer;
    }

    private JsonObject UserStudy(NameValueCollection form)
    {
        JsonObject me = Authorized(form);
        if (me == null) { return Error(-4); }
        string prefix = me["id"] + "/";
        if (form["act"] == "save")
        {
            JsonObject record = new JsonObject();
            foreach (string field in new[] { "book_id", "lesson_id", "box_id", "right", "wrong", "overtime", "study_loop", "question_status" })
            {
                record[field] = form[field];
            }
            record["study_time"] = DateTime.Now.ToString(TimeFormat);
            records[prefix + form["book_id"] + "/" + form["lesson_id"]] = record;
            return Error(0);
        }
        if (form["act"] != "load") { return Error(-2); }
        JsonArray lessons = new JsonArray();
        foreach (KeyValuePair<string, JsonObject> record in records.Where(r => r.Key.StartsWith(prefix + form["book"] + "/")))
        {
            lessons.Add(record.Value.DeepClone());
        }
        JsonObject answer = Error(0);
        answer["lesson_list"] = lessons;
        return answer;
    }

    private JsonObject UserConfig(NameValueCollection form)
    {
        JsonObject me = Authorized(form);
        if (me == null) { return Error(-4); }
        if (form["act"] != "save") { return Error(-2); }
        me["is_enable_sound"] = int.Parse(form["is_enable_sound"]);
        me["book_id"] = int.Parse(form["book_id"]);
        return Error(0);
    }

    // the user whose id and pwd match: pwd is md5(md5(password) + salt) in lower-case hex
    private JsonObject Authorized(NameValueCollection form)
    {
        JsonObject user = users.FirstOrDefault(u => u["id"].ToString() == form["id"]);
        return user != null && form["pwd"] == Md5(Md5((string)user["password"]) + (string)user["salt"]) ? user : null;
    }

    private SortedSet<DateTime> LoginDays(int id)
    {
        if (!loginDays.ContainsKey(id)) { loginDays[id] = new SortedSet<DateTime>(); }
        return loginDays[id];
    }

    private static string Md5(string text) { return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text))); }

    private static JsonObject Error(int code) { return new JsonObject { ["error"] = code }; }
}
