using System.Collections.Generic;
using System.Net;

namespace RgAuthWcf
{
    /// <summary>
    /// Raw reply of one server call: the HTTP status and the unparsed body. Callers check code
    /// before they parse result, and most decrypt result first.
    /// </summary>
    public class ResponseAnswer
    {
        public HttpStatusCode code { get; set; }
        public string result { get; set; }
    }

    /// <summary>
    /// Common envelope of server JSON. When status is false, error holds the server's text, and
    /// some callers match that text exactly.
    /// </summary>
    public class BaseResponse
    {
        public bool status { get; set; }
        public string error { get; set; }
    }

    public class Test_Connect : BaseResponse
    {
        public string mysqlError { get; set; }
        public float alltime { get; set; }
    }

    /// <summary>
    /// Reply to the key exchange. A non-empty recommendedServer makes Key_Exchange move to that
    /// host and start again. Otherwise AESMessage must decrypt to the fixed check text.
    /// </summary>
    public class KeyExchange
    {
        public string AESMessage { get; set; }
        public string recommendedServer { get; set; }
        public string error { get; set; }

        public void Error(string message)
        {
            error = message;
        }
    }

    //Отправляется на Ath2
    public class SendAuthRentalWCF
    {
        public string login { get; set; }
        public string password { get; set; }
        public string mac { get; set; }
        public string proc { get; set; }
        public string token { get; set; }
        public string wmic { get; set; }
        public string auth_server_plus_token { get; set; }
    }

    /// <summary>
    /// Decrypted Ath2 reply. id_user arrives as a string and is parsed to int only when result is
    /// true, so a non-numeric value throws at that point.
    /// </summary>
    public class AuthRentalWCF : BaseResponse
    {
        public bool result { get; set; }
        public string id_user { get; set; }
        public int ver { get; set; }
        public int confirmation { get; set; }
        public string rkey { get; set; }
    }

    //ConnectSettings.user
    public class User
    {
        public string LoginUser { get; set; }
        public string PasswodUser { get; set; }
        public string Mac { get; set; }
        public string Sn_proc { get; set; }
        public string Token { get; set; }
        public string wmic { get; set; }
        public string AuthServerPlusToken { get; set; }
        public int Id { get; set; }
        public int Verint { get; set; }
        public int Confirmation { get; set; }
        public int id_insert_log { get; set; }
        public string rkey { get; set; }
        public bool garvatix_connect { get; set; }
    }

    //ConnectSettings.commandLine
    public class CommandLine
    {
        public string idgame { get; set; }
        public int farm { get; set; }
    }

    public class ResultWcf
    {
        public int status { get; set; }
    }

    public class Features
    {
        public int rtb { get; set; }
        public bool twostep { get; set; }
    }

    public class Account
    {
        public int result { get; set; }
        public bool status { get; set; }
        public int id { get; set; }
        public string id_encrypt { get; set; }
        public string id_steamlogin { get; set; }
        public string steamlogin { get; set; }
        public string steampass { get; set; }
        public string owner { get; set; }
        public string api_steam_id { get; set; }
        public string name_acc { get; set; }
        public int cibercafe { get; set; }
        public string pin { get; set; }
        public bool is_secondary { get; set; }
        public Features features { get; set; }
    }

    /// <summary>
    /// id_insert_log is a string here. Accaunt_check_ip_rental accepts the session only when it
    /// parses as an int.
    /// </summary>
    public class AccountData : BaseResponse
    {
        public bool result { get; set; }
        public string id_insert_log { get; set; }
        public Account Account { get; set; }
    }

    public class AccountFree2 : BaseResponse
    {
        public string game_real { get; set; }
        /// <summary>
        /// Starts as an empty list, so a reply without a tables field gives an empty list and not
        /// null.
        /// </summary>
        public List<Account> tables { get; set; } = new List<Account>();
    }

    public class Accaunt_check : BaseResponse
    {
        public int result { get; set; }
    }

    public class GameLaunch
    {
        public string idgame { get; set; }
        public string version { get; set; }
        public string real_idgame { get; set; }
        public bool is_prime_block { get; set; }
    }

    public class GetGameList : BaseResponse
    {
        /// <summary>
        /// Starts as an empty list, so a reply without gameList gives an empty list.
        /// </summary>
        public List<GameLaunch> gameList { get; set; } = new List<GameLaunch>();
    }

    public class ResultGetmailCod : BaseResponse
    {
        public bool imap_error { get; set; }
        public string mails { get; set; }
    }

    public class Timelost : BaseResponse
    {
        public int notime { get; set; }
        public int bilingtime { get; set; }
        public string login_user { get; set; }
    }

    public class LaunchGame : BaseResponse
    {
    }

    public class ResultResponse : BaseResponse
    {
        public string data { get; set; }
    }

    public class AddInventoryItems
    {
        public int add_inventory { get; set; }
        public int drop_rank { get; set; }
        public string error { get; set; }
    }

    public class SignatureQRResponse : BaseResponse
    {
        public string signature { get; set; }
    }
}
