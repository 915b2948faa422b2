// A stand-in for the GarvaTix server, the web service that the client library talks to and that can't be had here.
// It listens on 127.0.0.1, answers each path the library's Wcf client posts to in the form CommandWCF reads,
// computed from the request and data.json. Its own JSON and crypto: it does not reference the library.
// Billing is not rebuilt: Timelost always answers unpaid.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarvaTixStandIn
{
    public class Session
    {
        public byte[] key, iv;
        public int account;
        public int log;
    }

    public class GarvaTixServer
    {
        public JObject Data;
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        // Every path asked, and what the reports gave (decrypted where it was encrypted)
        public readonly List<string> Calls = new List<string>();
        public readonly List<(string path, Dictionary<string, string> fields)> Kept = new List<(string, Dictionary<string, string>)>();
        readonly Dictionary<string, JArray> inventory = new Dictionary<string, JArray>();
        readonly RSA rsa = RSA.Create();
        readonly HttpListener listener = new HttpListener();
        int lastLog = 100;

        public GarvaTixServer(string dir)
        {
            Data = JObject.Parse(File.ReadAllText(Path.Combine(dir, "data.json")));
            rsa.ImportFromPem(File.ReadAllText(Path.Combine(dir, "server.key")));
        }

        public static async Task Main(string[] args)
        {
            var server = new GarvaTixServer(AppContext.BaseDirectory);
            Console.WriteLine($"GarvaTix stand-in on {server.Start(int.Parse(args[0]))}");
            await Task.Delay(Timeout.Infinite);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts listening (port 0: a free one) and answers requests one at a time; returns the base URL
        /// </summary>
        public string Start(int port)
        {
            if (port == 0)
                port = FreePort();
            string url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var ctx = await listener.GetContextAsync();
                    try
                    {
                        Answer(ctx, HttpStatusCode.OK, Handle(ctx));
                    }
                    catch (Exception e)
                    {
                        Answer(ctx, HttpStatusCode.InternalServerError, e.Message);
                    }
                }
            });
            return url.TrimEnd('/');
        }

        public void Stop() => listener.Close();

        static void Answer(HttpListenerContext ctx, HttpStatusCode code, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = (int)code;
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }

        static string Json(object o) => JsonConvert.SerializeObject(o);

        JArray List(string name) => (JArray)Data[name];

        JToken Game(string idgame) => List("games").FirstOrDefault(g => (string)g["idgame"] == idgame);

        JToken Account(int id) => List("accounts").FirstOrDefault(a => (int)a["id"] == id);

        bool TakenByOther(JToken acc, Session session) => Sessions.Values.Any(o => o != session && o.account == (int)acc["id"]);

        IEnumerable<JToken> Free(string idgame, Session session) => List("accounts").Where(a => (string)a["idgame"] == idgame && !TakenByOther(a, session));

        string Handle(HttpListenerContext ctx)
        {
            var watch = Stopwatch.StartNew();
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            Calls.Add(path);
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var fields = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
            string sid = ctx.Request.Cookies["GTSESSID"]?.Value;
            Sessions.TryGetValue(sid ?? "", out Session session);

            string Encrypt(string text)
            {
                using Aes aes = Aes.Create();
                aes.Key = session.key;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), session.iv));
            }
            string Decrypt(string text)
            {
                using Aes aes = Aes.Create();
                aes.Key = session.key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), session.iv));
            }
            string DecryptField(string name) => Decrypt(fields[name]);
            string EncryptJson(object o) => Encrypt(Json(o));
            JToken User() => List("users").First(u => (string)u["id"] == DecryptField("id"));
            object EncryptedAccount(JToken a) => new
            {
                result = 1, status = true, id = (int)a["id"], id_steamlogin = Encrypt((string)a["id"]),
                steamlogin = Encrypt((string)a["steamlogin"]), steampass = Encrypt((string)a["steampass"]),
                owner = Encrypt((string)a["owner"]), api_steam_id = Encrypt((string)a["api_steam_id"]), name_acc = Encrypt((string)a["name_acc"]),
            };
            object Games() => new { status = true, gameList = List("games").Select(g => new { idgame = g["idgame"], version = g["version"] }) };
            string Names(string list) => Json(new { status = true, result = string.Join(",", List(list).Take(int.Parse(DecryptField("count")))) });

            switch (path)
            {
                case "Test_Connect":
                    return Json(new { status = true, error = "", mysqlError = (string)Data["mysqlError"] ?? "", alltime = watch.Elapsed.TotalSeconds });
                case "GetListServers":
                    return string.Join("<br>", List("servers"));
                case "Key_exchange":
                    byte[] Unwrap(string b64) => rsa.Decrypt(Convert.FromBase64String(b64.Replace('-', '+').Replace('_', '/').PadRight((b64.Length + 3) / 4 * 4, '=')), RSAEncryptionPadding.Pkcs1);
                    session = new Session { key = Unwrap(fields["key"]), iv = Unwrap(fields["iv"]) };
                    sid = Guid.NewGuid().ToString("N");
                    Sessions[sid] = session;
                    ctx.Response.SetCookie(new Cookie("GTSESSID", sid, "/"));
                    return Json(new { AESMessage = Encrypt("AES OK"), recommendedServer = (string)Data["recommendedServer"] ?? "" });
            }
            if (session == null)
                return Json(new { status = false, error = "No SESSION key" });

            JToken acc, game;
            switch (path)
            {
                case "Ath2":
                    var login = JObject.Parse(DecryptField("data"));
                    var user = List("users").FirstOrDefault(u => (string)u["login"] == (string)login["login"]);
                    if (user == null || (string)user["password"] != (string)login["password"])
                        return EncryptJson(new { status = false, result = false, error = "Неверный логин или пароль" });
                    return EncryptJson(new { status = true, result = true, id_user = (string)user["id"], ver = user["ver"], confirmation = user["confirmation"], rkey = user["rkey"] });
                case "ClossConnect":
                    Sessions.Remove(sid);
                    return Json(new { status = 1 });
                case "GetOverplus":
                    acc = Free(fields["idgame"], session).FirstOrDefault();
                    return acc == null ? Json(new { result = 0, status = true }) : Json(EncryptedAccount(acc));
                case "Only_my_acc":
                    acc = Free(DecryptField("idgame"), session).FirstOrDefault();
                    if (acc == null)
                        return Json(new { status = true, result = false, error = "Нет свободных аккаунтов" });
                    return Json(new { status = true, result = true, Account = new { id_encrypt = Encrypt((string)acc["id"]), steamlogin = Encrypt((string)acc["steamlogin"]), steampass = Encrypt((string)acc["steampass"]) } });
                case "Coll_ac_free2":
                    game = Game(DecryptField("idgame"));
                    if (game == null)
                        return EncryptJson(new { status = false, error = "Нет такой игры" });
                    return EncryptJson(new { status = true, game_real = game["real"], tables = Free((string)game["real"], session).Select(EncryptedAccount) });
                case "SearchAccount":
                    string idgame = DecryptField("idgame"), search = DecryptField("search");
                    return EncryptJson(new { status = true, tables = List("accounts").Where(a => (string)a["idgame"] == idgame && ((string)a["steamlogin"]).Contains(search)).Select(EncryptedAccount) });
                case "AccountSecondary":
                    string platform = DecryptField("platform");
                    acc = List("accounts").FirstOrDefault(a => (string)a["platform"] == platform && !TakenByOther(a, session));
                    if (acc == null)
                        return Json(new { status = false, error = "Нет аккаунта", steamlogin = Encrypt(""), steampass = Encrypt(""), name_acc = Encrypt("") });
                    return Json(EncryptedAccount(acc));
                case "Accaunt_check":
                    acc = Account(int.Parse(DecryptField("steamlogin_id")));
                    return Json(new { status = true, result = TakenByOther(acc, session) ? 0 : 1 });
                case "Accaunt_check_ip":
                    acc = Account(int.Parse(DecryptField("id_acc")));
                    if (acc == null || TakenByOther(acc, session))
                        return EncryptJson(new { status = true, result = false, error = "Этот аккаунт уже занят." });
                    session.account = (int)acc["id"];
                    session.log = ++lastLog;
                    return EncryptJson(new
                    {
                        status = true, result = true, id_insert_log = session.log.ToString(),
                        Account = new { id_steamlogin = acc["id"], steamlogin = acc["steamlogin"], steampass = acc["steampass"], owner = acc["owner"], cibercafe = acc["cibercafe"], api_steam_id = acc["api_steam_id"], pin = acc["pin"], features = new { rtb = 0, twostep = false } },
                    });
                case "Gamelist":
                case "GameList":
                    return Json(Games());
                case "Gamelist2":
                case "Gamelist3":
                    return EncryptJson(Games());
                case "Exelist":
                    game = Game(fields["idgame"]);
                    return EncryptJson(new { idgame = fields["idgame"], version = game?["version"] });
                case "SetNewVersion":
                    Game(fields["id_game"])["version"] = fields["new_ver"];
                    return Json(new { status = true });
                case "GetFirstFreeGame":
                    game = Game(DecryptField("idgame"));
                    return Json(new { status = game != null, data = game?["free"], error = game == null ? "Нет такой игры" : "" });
                case "GetMail":
                case "GetPubgCod":
                    acc = Account(session.account);
                    if (acc == null)
                        return Json(new { status = true, imap_error = true, error = "No account id" });
                    if ((string)acc["code"] == "")
                        return Json(new { status = true, imap_error = true, error = "Нет новых писем" });
                    return Json(new { status = true, imap_error = false, mails = acc["code"] });
                case "GetQrSignature":
                    using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)Data["qr_key"])))
                        return EncryptJson(new { status = true, signature = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{DecryptField("clientId")}:{DecryptField("version")}:{DecryptField("steamId")}"))) });
                case "Get_socialclub_key":
                case "Remove_socialclub_key":
                    string social = DecryptField("login_social");
                    acc = List("accounts").FirstOrDefault(a => (string)a["steamlogin"] == social);
                    if (acc == null || (string)acc["socialclub"] == "")
                        return Json(new { status = false, error = "Нет ключа Social Club" });
                    string key = (string)acc["socialclub"];
                    if (path == "Remove_socialclub_key")
                        acc["socialclub"] = "";
                    return Json(new { status = true, data = key });
                case "Timelost":
                    // billing: always unpaid
                    return Json(new { status = true, notime = 1, bilingtime = 0, login_user = Encrypt((string)User()["login"]) });
                case "GetIgnorProcess":
                    return Names("ignor_process");
                case "GetIgnorFiles":
                    return Names("ignor_files");
                case "IsNeedRescanInventory":
                    return Json(new { status = true, result = !inventory.ContainsKey(fields["apiSteamId"]) });
                case "AddInventoryItems":
                    var items = JArray.Parse(fields["inventoryJson"]);
                    inventory[fields["apiSteamId"]] = items;
                    return Json(new { status = true, add_inventory = items.Count, drop_rank = 0 });
                case "AddMacId":
                case "AddClaim":
                case "SteamGuard":
                case "SteamGuardBAN":
                case "AttentionCheats":
                case "Ban_in":
                case "SendAuthError":
                case "Nolicence":
                case "SendNewPass":
                case "Launch_game":
                case "BoxReceived":
                case "SendProcess":
                case "SendFiles":
                case "DoubleAuthorization":
                    Kept.Add((path, fields.ToDictionary(p => p.Key, p => { try { return Decrypt(p.Value); } catch { return p.Value; } })));
                    return path.StartsWith("Add") ? Json(new { status = 1 }) : Json(new { status = true });
            }
            throw new Exception($"No such path: {path}");
        }
    }
}
