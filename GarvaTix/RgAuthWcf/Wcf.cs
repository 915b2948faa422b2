using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RgAuthWcf
{
    /// <summary>
    /// HTTP-клиент сервера GarvaTix: каждый вызов отправляет свои аргументы полями формы на свой путь под adress.
    /// Cookie сессии хранятся: ключ AES сервер держит в своей сессии.
    /// </summary>
    public static class Wcf
    {
        public static string adress = "";
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        /// <summary>
        /// null, когда сервер недоступен или не ответил до тайм-аута клиента
        /// </summary>
        static async Task<ResponseAnswer> Post(object fields, [CallerMemberName] string path = "")
        {
            var form = fields.GetType().GetProperties().ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(fields)));
            try
            {
                using var response = await client.PostAsync($"{adress.TrimEnd('/')}/{path}", new FormUrlEncodedContent(form));
                return new ResponseAnswer { code = response.StatusCode, result = await response.Content.ReadAsStringAsync() };
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                return null;
            }
        }

        public static Task<ResponseAnswer> Test_Connect() => Post(new { });
        public static Task<ResponseAnswer> GetListServers() => Post(new { });
        public static Task<ResponseAnswer> Key_exchange(string key, string iv) => Post(new { key, iv });
        public static Task<ResponseAnswer> Ath2(string data) => Post(new { data });
        public static Task<ResponseAnswer> AddMacId(string mac, string proc, string name_comp, string id, bool auth_server = false) => Post(new { mac, proc, name_comp, id, auth_server });
        public static Task<ResponseAnswer> AddСlaim(string claim, string id, int status, int repetitions) => Post(new { claim, id, status, repetitions }, "AddClaim");
        public static Task<ResponseAnswer> GetOverplus(string idgame, string id) => Post(new { idgame, id });
        public static Task<ResponseAnswer> Only_my_acc(string idgame, string id, string farm, string gameguard) => Post(new { idgame, id, farm, gameguard });
        public static Task<ResponseAnswer> Exelist(string idgame, string id) => Post(new { idgame, id });
        public static Task<ResponseAnswer> AccountSecondary(string platform, string id) => Post(new { platform, id });
        public static Task<ResponseAnswer> ClossConnect(string id) => Post(new { id });
        public static Task<ResponseAnswer> Accaunt_check(string steamlogin_id, string id) => Post(new { steamlogin_id, id });
        public static Task<ResponseAnswer> Accaunt_check_ip(string commandLine, string compname, string id_acc, string id) => Post(new { commandLine, compname, id_acc, id });
        public static Task<ResponseAnswer> Nolicence(string idgame, string id) => Post(new { idgame, id });
        public static Task<ResponseAnswer> SendNewPass(string steampass_new, string id) => Post(new { steampass_new, id });
        public static Task<ResponseAnswer> Gamelist(string id) => Post(new { id });
        public static Task<ResponseAnswer> GameList(string id) => Post(new { id });
        public static Task<ResponseAnswer> Gamelist2() => Post(new { });
        public static Task<ResponseAnswer> Gamelist3() => Post(new { });
        public static Task<ResponseAnswer> SteamGuard(string id, string mes) => Post(new { id, mes });
        public static Task<ResponseAnswer> SteamGuardBAN(string id, string mes) => Post(new { id, mes });
        public static Task<ResponseAnswer> GetMail(bool delete, bool secondary, bool no_mobile, string id) => Post(new { delete, secondary, no_mobile, id });
        public static Task<ResponseAnswer> GetPubgCod(string id) => Post(new { id });
        public static Task<ResponseAnswer> DoubleAuthorization(string id) => Post(new { id });
        public static Task<ResponseAnswer> AttentionCheats(string id) => Post(new { id });
        public static Task<ResponseAnswer> Ban_in(string dateban, string reason_ban, string id) => Post(new { dateban, reason_ban, id });
        public static Task<ResponseAnswer> SendAuthError(string auth_error, string id) => Post(new { auth_error, id });
        public static Task<ResponseAnswer> SetNewVersion(string new_ver, string id_game, string id) => Post(new { new_ver, id_game, id });
        public static Task<ResponseAnswer> Timelost(string id_insert_log, string id, string idgame, string id_acc, string resultAuth) => Post(new { id_insert_log, id, idgame, id_acc, resultAuth });
        public static Task<ResponseAnswer> Coll_ac_free2(string idgame, string farm, string gameguard, string region) => Post(new { idgame, farm, gameguard, region });
        public static Task<ResponseAnswer> Launch_game(string id, string enule_json) => Post(new { id, enule_json });
        public static Task<ResponseAnswer> BoxReceived(string id) => Post(new { id });
        public static Task<ResponseAnswer> GetFirstFreeGame(string id, string idgame) => Post(new { id, idgame });
        public static Task<ResponseAnswer> IsNeedRescanInventory(string apiSteamId, string rankCS, string profileRankCS, long unixTimeUpdateInventory, string id) => Post(new { apiSteamId, rankCS, profileRankCS, unixTimeUpdateInventory, id });
        public static Task<ResponseAnswer> AddInventoryItems(string apiSteamId, string inventoryJson, string walletBalance, string id) => Post(new { apiSteamId, inventoryJson, walletBalance, id });
        public static Task<ResponseAnswer> GetIgnorProcess(string count, string id) => Post(new { count, id });
        public static Task<ResponseAnswer> SendProcess(string processList, string id) => Post(new { processList, id });
        public static Task<ResponseAnswer> GetIgnorFiles(string count, string id) => Post(new { count, id });
        public static Task<ResponseAnswer> SendFiles(string processList, string id) => Post(new { processList, id });
        public static Task<ResponseAnswer> Get_socialclub_key(string login_social, string id) => Post(new { login_social, id });
        public static Task<ResponseAnswer> Remove_socialclub_key(string login_social, string id) => Post(new { login_social, id });
        public static Task<ResponseAnswer> SearchAccount(string idgame, string search) => Post(new { idgame, search });
        public static Task<ResponseAnswer> GetQrSignature(string clientId, string version, string steamId) => Post(new { clientId, version, steamId });
    }
}
