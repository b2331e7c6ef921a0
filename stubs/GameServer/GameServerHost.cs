// Stand-in for the game's HTTP server and bundle server (not rebuilt): it computes every answer
// from the request and its accounts (in memory, or kept in a file), and zips bundle folders of the
// data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Listens on 127.0.0.1 at a free port. POST /&lt;any prefix&gt;/&lt;name&gt;.php answers the game's
    /// endpoints (routed on the last path segment); GET /bundles/&lt;name&gt; answers the folder
    /// &lt;dataFolder&gt;/bundles/&lt;name&gt;/ as a zip. Data files are read on each request.
    /// Thread-safe: requests are handled under one lock.
    /// </summary>
    public class GameServerHost : IDisposable
    {
        static readonly string[] Endpoints =
        {
            "force_upgrade_api.php", "get_token_api.php", "get_account_api.php", "game_config_api.php",
            "get_book_list_api.php", "update_user_action_api.php", "update_book_status_api.php",
            "update_daily_reward_api.php", "update_daily_login_reward_api.php", "send_iap_receipt_api.php",
        };

        readonly string dataFolder;
        readonly object gate = new object();
        readonly List<RecordedRequest> requests = new List<RecordedRequest>();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.Ordinal);
        readonly HashSet<string> tokens = new HashSet<string>(StringComparer.Ordinal);
        readonly HashSet<string> receipts = new HashSet<string>(StringComparer.Ordinal);
        readonly string accountsFile;
        HttpListener listener;
        int nextAccountId = 1;

        /// <param name="accountsFile">where the accounts are kept across starts (null: in memory only)</param>
        public GameServerHost(string dataFolder, string accountsFile = null)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.accountsFile = accountsFile;
            if (accountsFile == null || !File.Exists(accountsFile)) return;
            foreach (Account acc in JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accountsFile), Helpers.Json))
            {
                accounts[acc.UserId] = acc;
                nextAccountId = Math.Max(nextAccountId, acc.Id + 1);
                receipts.UnionWith(acc.Receipts);
            }
        }

        public int Port { get; private set; }
        /// <summary>With its scheme: the game gives an address without one https, which this stand-in does not speak.</summary>
        public string GameServerUrl => "http://127.0.0.1:" + Port;
        /// <summary>With the trailing slash; the game appends the bundle name.</summary>
        public string AssetBundleServerUrl => "http://127.0.0.1:" + Port + "/bundles/";

        /// <summary>A snapshot of every request so far, in the order they were handled.</summary>
        public List<RecordedRequest> Requests
        {
            get { lock (gate) return new List<RecordedRequest>(requests); }
        }

        /// <summary>The live in-memory account, or null.</summary>
        public Account FindAccount(string userId)
        {
            lock (gate) return userId != null && accounts.TryGetValue(userId, out Account a) ? a : null;
        }

        public void Start()
        {
            if (listener != null) return;
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    l.Start();
                    listener = l;
                    Port = port;
                    break;
                }
                catch (HttpListenerException) when (attempt < 20)
                {
                    l.Close();
                }
            }
            new Thread(Loop) { IsBackground = true, Name = "GameServer:" + Port }.Start(listener);
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Stop();
        }

        void Loop(object state)
        {
            var l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            HttpListenerResponse response = ctx.Response;
            try
            {
                HttpListenerRequest request = ctx.Request;
                string[] segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                string last = segments.Length > 0 ? Uri.UnescapeDataString(segments[segments.Length - 1]) : "";
                int status;
                string contentType;
                byte[] body;
                if (segments.Length >= 2 && segments[segments.Length - 2] == "bundles")
                {
                    body = Bundle(last, out status);
                    contentType = status == 200 ? "application/octet-stream" : "text/plain; charset=utf-8";
                }
                else
                {
                    byte[] raw;
                    using (var ms = new MemoryStream())
                    {
                        request.InputStream.CopyTo(ms);
                        raw = ms.ToArray();
                    }
                    Dictionary<string, string> form = Helpers.ParseForm(raw);
                    string text = Answer(last, form, out status, out bool isJson);
                    contentType = isJson ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
                    body = Encoding.UTF8.GetBytes(text);
                }
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: request failed: " + e.Message);
                try { response.StatusCode = 500; response.Close(); }
                catch (Exception) { try { response.Abort(); } catch (Exception) { } }
            }
        }

        byte[] Bundle(string name, out int status)
        {
            string folder = Path.Combine(dataFolder, "bundles", name);
            bool ok = name.Length > 0 && name != "." && name != ".." && name.IndexOfAny(new[] { '/', '\\' }) < 0 && Directory.Exists(folder);
            byte[] body = ok ? Helpers.ZipFolder(folder) : Encoding.UTF8.GetBytes("bundle not found: " + name);
            status = ok ? 200 : 404;
            lock (gate)
            {
                requests.Add(new RecordedRequest
                {
                    Endpoint = "bundles/" + name,
                    StatusCode = status,
                    Answer = ok ? "zip of " + name + ", " + body.Length + " bytes" : "bundle not found: " + name,
                });
            }
            return body;
        }

        string Answer(string endpoint, Dictionary<string, string> form, out int status, out bool isJson)
        {
            lock (gate)
            {
                status = 200;
                isJson = true;
                string answer;
                if (Array.IndexOf(Endpoints, endpoint) < 0)
                {
                    status = 404;
                    isJson = false;
                    answer = "unknown endpoint: " + endpoint;
                }
                else
                {
                    JsonObject upgrade = Helpers.ReadObject(dataFolder, "force_upgrade.json");
                    if (endpoint != "force_upgrade_api.php" && Helpers.BoolOf(upgrade, "is_maintenance"))
                    {
                        answer = Helpers.ToJson(new { result = "maintenance", result_code = "503", maintenance_message = (string)upgrade["maintenance_message"] ?? "" });
                    }
                    else if (form.TryGetValue("token", out string token) && !tokens.Contains(token))
                    {
                        isJson = false;
                        answer = "token error";
                    }
                    else
                    {
                        answer = Compute(endpoint, form, upgrade);
                        if (accountsFile != null) File.WriteAllText(accountsFile, JsonSerializer.Serialize(accounts.Values, Helpers.Json));
                    }
                }
                requests.Add(new RecordedRequest { Endpoint = endpoint, Form = form, StatusCode = status, Answer = answer });
                return answer;
            }
        }

        string Compute(string endpoint, Dictionary<string, string> form, JsonObject upgrade)
        {
            DateTime now = DateTime.UtcNow;
            JsonObject config = Helpers.ReadObject(dataFolder, "game_config.json");
            switch (endpoint)
            {
                case "force_upgrade_api.php":
                    if (form.ContainsKey("language_code")) upgrade["language_code"] = form["language_code"];
                    return upgrade.ToJsonString(Helpers.Json);

                case "get_token_api.php":
                    string token = Guid.NewGuid().ToString("N");
                    tokens.Add(token);
                    return Helpers.ToJson(new { token, result_code = "200" });

                case "get_account_api.php":
                    return GetAccount(form, config, now);

                case "game_config_api.php":
                    config["server_time"] = Helpers.Time(now);
                    config["daily_refresh_time"] = Helpers.Time(NextMidnight(now));
                    return config.ToJsonString(Helpers.Json);

                case "get_book_list_api.php":
                    string bookList = Path.Combine(dataFolder, "book_list.json");
                    return File.Exists(bookList) ? File.ReadAllText(bookList) : "{\"banner_list\":[],\"category_list\":[]}";
            }

            // The rest belong to the account named by user_id.
            Account acc = accounts.TryGetValue(Helpers.Str(form, "user_id"), out Account found) ? found : null;
            if (acc != null) Refresh(acc, config, now);
            if (endpoint == "update_book_status_api.php")
            {
                // The game sends its saved progress before it knows its account (e.g. a user id
                // this server never issued); that progress has nowhere to go but is not refused.
                if (acc != null) UpdateBookStatus(acc, form);
                return Result(acc != null ? "ok" : "no account, not stored", "200");
            }
            if (acc == null)
            {
                if (endpoint.StartsWith("update_daily", StringComparison.Ordinal))
                    return RewardResult("102", 0, now, "unknown user_id");
                return Result("unknown user_id", "102");
            }
            switch (endpoint)
            {
                case "update_user_action_api.php":
                    return UserAction(acc, form);

                case "update_daily_reward_api.php":
                    if (acc.DailyRewardTimes <= 0)
                        return RewardResult("102", acc.KeyCount, now, "no daily reward left today");
                    acc.DailyRewardTimes--;
                    acc.KeyCount += Helpers.IntOf(config, "daily_reward_hearts");
                    return RewardResult("200", acc.KeyCount, now, null);

                case "update_daily_login_reward_api.php":
                    // The game's "hearts recovered" popup collects here too: after the first login
                    // nothing more is granted and the key total is answered.
                    if (acc.IsFirstLogin)
                        acc.KeyCount += Helpers.IntOf(config, "daily_reward_hearts");
                    acc.IsFirstLogin = false;
                    return RewardResult("200", acc.KeyCount, now, null);

                default: // send_iap_receipt_api.php
                    string receipt = Helpers.Str(form, "receipt_data");
                    if (receipt.Length == 0) return Result("empty receipt", "102");
                    if (!receipts.Add(receipt)) return Result("receipt already used", "102");
                    acc.Receipts.Add(receipt);
                    acc.IsPayUser = true;
                    // Product ids look like "<amount>keys.<...>" or "<amount>diamonds.<...>".
                    Match m = Regex.Match(receipt, @"(?<![0-9A-Za-z])(\d+)(keys|diamonds)\.");
                    if (m.Success)
                    {
                        int amount = int.Parse(m.Groups[1].Value);
                        if (m.Groups[2].Value == "keys") acc.KeyCount += amount; else acc.GemCount += amount;
                    }
                    return Result("ok", "200");
            }
        }

        string GetAccount(Dictionary<string, string> form, JsonObject config, DateTime now)
        {
            Account acc = accounts.TryGetValue(Helpers.Str(form, "user_id"), out Account found) ? found : null;
            string facebookId = Helpers.Str(form, "facebook_id");
            if (facebookId != "")
            {
                foreach (Account other in accounts.Values)
                {
                    if (other.FacebookId == facebookId) { acc = other; break; }
                }
            }
            if (acc == null)
            {
                JsonObject start = Helpers.ReadObject(dataFolder, "new_account.json");
                string userId;
                do { userId = "u" + Guid.NewGuid().ToString("N").Substring(0, 12); } while (accounts.ContainsKey(userId));
                acc = new Account
                {
                    Id = nextAccountId++,
                    UserId = userId,
                    DeviceId = Helpers.Str(form, "device_id"),
                    KeyCount = Helpers.IntOf(start, "key_count", 5),
                    GemCount = Helpers.IntOf(start, "gem_count", 20),
                    DailyRewardTimes = Helpers.IntOf(start, "daily_reward_times", 3),
                    IsPayUser = Helpers.BoolOf(start, "is_pay_user"),
                    IsFirstLogin = true,
                    CreateDate = now,
                    FreeKeyDate = now,
                    DailyRefillDay = now.Date,
                };
                accounts[userId] = acc;
            }
            if (facebookId != "") acc.FacebookId = facebookId;
            if (Helpers.Str(form, "twitter_id") != "") acc.TwitterId = form["twitter_id"];
            if (Helpers.Str(form, "language_code") != "") acc.LanguageCode = form["language_code"];
            acc.Token = Helpers.Str(form, "token");
            acc.LoginDate = now;
            Refresh(acc, config, now);
            return Helpers.ToJson(new
            {
                id = acc.Id.ToString(),
                user_id = acc.UserId,
                device_id = acc.DeviceId,
                facebook_id = acc.FacebookId,
                twitter_id = acc.TwitterId,
                language_code = acc.LanguageCode,
                gem_count = acc.GemCount.ToString(),
                key_count = acc.KeyCount.ToString(),
                create_date = Helpers.Time(acc.CreateDate),
                login_date = Helpers.Time(acc.LoginDate),
                free_key_date = Helpers.Time(acc.FreeKeyDate),
                is_first_login = acc.IsFirstLogin,
                is_pay_user = acc.IsPayUser,
                daily_reward_times = acc.DailyRewardTimes,
                token = acc.Token,
                expire_date = Helpers.Time(now.AddDays(1)),
                is_claimed_reward = new object[0],
                actionData = acc.Actions,
                bookStatusData = acc.BookStatus,
                cardData = new object[0],
                bookDependencyData = acc.Dependencies,
            });
        }

        /// <summary>Credits free keys that fell due and refills the daily rewards on a new UTC day.</summary>
        static void Refresh(Account acc, JsonObject config, DateTime now)
        {
            int max = Helpers.IntOf(config, "max_free_key_count");
            int each = Helpers.IntOf(config, "each_free_key_time");
            if (each > 0)
            {
                while (acc.KeyCount < max && now >= acc.FreeKeyDate)
                {
                    acc.KeyCount++;
                    acc.FreeKeyDate = acc.FreeKeyDate.AddSeconds(each);
                }
                if (acc.KeyCount >= max) acc.FreeKeyDate = now.AddSeconds(each);
            }
            if (now.Date > acc.DailyRefillDay)
            {
                acc.DailyRewardTimes = Math.Max(acc.DailyRewardTimes, Helpers.IntOf(config, "daily_reward_hearts_max_count"));
                acc.DailyRefillDay = now.Date;
            }
        }

        static string UserAction(Account acc, Dictionary<string, string> form)
        {
            int book = Helpers.Int(form, "book_id");
            int chapter = Helpers.Int(form, "chapter_id");
            int price = Helpers.Int(form, "price");
            string type = Helpers.Str(form, "action_type");
            string content = Helpers.Str(form, "action_content");
            var row = new ActionRow { user_id = acc.UserId, action_type = type, action_content = content, book_id = book, chapter_id = chapter, price = price };
            switch (type)
            {
                case "text_choice":
                case "image_choice":
                case "interactive_choice":
                    if (price <= 0) return Result("free choice", "201");
                    if (acc.Actions.Exists(a => a.book_id == book && a.chapter_id == chapter && a.action_type == type && a.action_content == content))
                        return Result("already paid", "201");
                    if (acc.GemCount < price) return Result("not enough gems", "103");
                    acc.GemCount -= price;
                    acc.Actions.Add(row);
                    return Result("ok", "200");

                case "book_start":
                case "chapter_reset":
                case "book_reset":
                    price = Math.Max(price, 0);
                    if (acc.KeyCount < price) return Result("not enough keys", "104");
                    acc.KeyCount -= price;
                    acc.Actions.Add(row);
                    if (type == "chapter_reset")
                    {
                        BookStatusRow status = acc.GetOrAddStatus(book, chapter);
                        status.chapter_index = 0;
                        status.reset_count++;
                    }
                    else if (type == "book_reset")
                    {
                        acc.BookStatus.RemoveAll(s => s.book_id == book);
                        acc.Dependencies.RemoveAll(d => d.dependency_key.StartsWith("book_" + book + "_", StringComparison.Ordinal));
                    }
                    return Result("ok", "200");

                case "book_complete":
                case "book_complete_extra_reward":
                    acc.GemCount += Math.Max(price, 0);
                    acc.Actions.Add(row);
                    // Either reward completes the chapter: the player takes one of them.
                    BookStatusRow completed = acc.GetOrAddStatus(book, chapter);
                    completed.is_completed_chapter = 1;
                    completed.complete_count++;
                    return Result("ok", "200");

                default:
                    return Result("unknown action_type: " + type, "102");
            }
        }

        static void UpdateBookStatus(Account acc, Dictionary<string, string> form)
        {
            BookStatusRow row = acc.GetOrAddStatus(Helpers.Int(form, "book_id"), Helpers.Int(form, "chapter_id"));
            row.chapter_index = Helpers.Int(form, "chapter_index", row.chapter_index);
            if (Helpers.Str(form, "game_name") != "") row.game_name = form["game_name"];
            if (Helpers.Str(form, "game_face_id") != "") row.game_face_id = form["game_face_id"];
            if (Helpers.Str(form, "game_hair_id") != "") row.game_hair_id = form["game_hair_id"];
            if (Helpers.Str(form, "game_outfit_id") != "") row.game_outfit_id = form["game_outfit_id"];
            string key = Helpers.Str(form, "dependency_key");
            if (key != "")
            {
                acc.Dependencies.RemoveAll(d => d.dependency_key == key);
                acc.Dependencies.Add(new DependencyRow { dependency_key = key, dependency_value = Helpers.Str(form, "dependency_value") });
            }
        }

        static string Result(string result, string code)
        {
            return Helpers.ToJson(new { result, result_code = code });
        }

        /// <summary>The shape of API_UpdateDailyReward / API_UpdateDailyLoginReward: result {key, daily_refresh_time}.</summary>
        static string RewardResult(string code, int keys, DateTime now, string message)
        {
            var result = new JsonObject { ["key"] = keys, ["daily_refresh_time"] = Helpers.Time(NextMidnight(now)) };
            if (message != null) result["message"] = message;
            return new JsonObject { ["result_code"] = code, ["result"] = result }.ToJsonString(Helpers.Json);
        }

        static DateTime NextMidnight(DateTime utc)
        {
            return utc.Date.AddDays(1);
        }
    }
}
