/*
 * Wraps each server request made through Wcf: arguments are encrypted with one shared AES session,
 * the request is sent, and the reply is decoded into model objects or plain values. Key_Exchange
 * has to succeed first. It tests the current address, sends the AES key and IV wrapped with the
 * RSA certificate held in cert_strng, checks that the server can decrypt a probe, and logs the
 * user in, filling ConnectSettings.user with the Id that later requests encrypt and send. The
 * current address is shared state in Wcf.adress and ConnectSettings.adressList/adress_nomber,
 * which NextAdressAdd, NextAdressReconect, the test methods and GetBestServer all change. Many
 * methods log failures and return a default, others pass fatal errors to Exit.KillallAsyc, and
 * several reconnect and repeat the request when the server reports a missing session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using UtilityUC;
using Newtonsoft.Json;
using PHPCryptography;
using MyLog;
using RgAuthWcf;
using System.Linq;
using Newtonsoft.Json.Linq;
using Polly;

namespace WCF
{
    /// <summary>
    /// All members are static, so the AES session and the key, close and retry flags below are
    /// shared by every caller in the process.
    /// </summary>
    public class CommandWCF
    {
        /// <summary>
        /// One AES session encrypts every request argument and decrypts encrypted replies. Requests
        /// only make sense after Key_Exchange has registered its key and IV with the server.
        /// </summary>
        public static AEStoPHPCryptography aes = new AEStoPHPCryptography();
        /// <summary>
        /// Set after the first GenerateRandomKeys call, so reconnects and recommended-server
        /// retries resend the same key and IV instead of creating new ones.
        /// </summary>
        static bool keysGenerated = false;
        /// <summary>
        /// Certificate text loaded into a new RSA helper on each exchange; it has to be filled in
        /// before Key_Exchange runs, because that key wraps the AES key and IV.
        /// </summary>
        public static string cert_strng = "";
        /// <summary>
        /// One-shot flag, set when the server names a recommended server, so the recursive
        /// Key_Exchange keeps that address instead of reloading it from ConnectSettings.adressList;
        /// that call clears it at once.
        /// </summary>
        static bool isRecomend = false;
        /// <summary>
        /// Set by the first ConectClose call that gets past its checks and never cleared in this
        /// class, so later ConectClose calls skip the close request.
        /// </summary>
        static bool run_close = false;
        /// <summary>
        /// Counts consecutive mail errors reported to GetMail across calls; it goes back to 0 only
        /// when a GetMail reply arrives without the imap_error flag.
        /// </summary>
        static int imap_error = 0;

        /// <summary>
        /// Проверим соединение
        /// </summary>
        /// <param name="adress"></param>
        /// <returns></returns>
        public static async Task<bool> Testconnect(string adress)
        {
            // The address is stored before the test, so a successful check leaves Wcf.adress on
            // the server just tested and later Wcf calls go there.
            Wcf.adress = adress;
            await AddLog.InsertAsync($"Connect:{adress}", "Testconnect");
            ResponseAnswer resAnswer = await Wcf.Test_Connect();

            // A null response counts as an unreachable server and gives false.
            if (resAnswer != null)
            {
                // The body is parsed synchronously into Test_Connect; the server's status flag is
                // returned only when neither the general error nor the database error field holds
                // text, otherwise false.
                Test_Connect data_par = (Test_Connect)Utility.JsonParserSync(resAnswer.result, typeof(Test_Connect));
                if (string.IsNullOrEmpty(data_par.error)
                    && string.IsNullOrEmpty(data_par.mysqlError))
                {
                    return data_par.status;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the server list as one text body with entries separated by &lt;br&gt; and turns
        /// it into host-to-port pairs. On a non-OK status the body is logged and null is returned,
        /// so callers must handle null as well as an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<string, int>> GetListServers()
        {
            Dictionary<string, int> ip_list = null;
            ResponseAnswer serversCS = await Wcf.GetListServers();
            if (serversCS.code == HttpStatusCode.OK)
            {
                // The literal <br> is the separator; an empty body still yields one empty element,
                // which AddIpList skips.
                string[] lines = System.Text.RegularExpressions.Regex.Split(serversCS.result, @"<br>");
                if (lines.Length != 0) ip_list = await AddIpList(lines);
            }
            else
                await AddLog.InsertAsync(serversCS.result, "GetListServers");
            return ip_list;
        }

        /// <summary>
        /// Parses host:port entries. Each entry has its own try block, so one bad line is logged
        /// and the remaining lines are still added.
        /// </summary>
        static async Task<Dictionary<string, int>> AddIpList(string[] lines)
        {
            var ip_list = new Dictionary<string, int>();
            foreach (var server in lines)
            {
                try
                {
                    if (!string.IsNullOrEmpty(server))
                    {
                        // Entries with no colon, or with more than one, are ignored, because only
                        // a split into exactly two parts is accepted.
                        string[] adress = server.Split(':');
                        if (adress.Length == 2)
                        {
                            // The TryParse result is not checked, so a non-numeric port is stored
                            // as 0: srv:8080 gives srv -> 8080, but srv:abc gives srv -> 0.
                            int.TryParse(adress[1], out int port);
                            // Dictionary.Add throws on a repeated host and the catch logs it, so
                            // the first port seen for a host is kept.
                            ip_list.Add(adress[0], port);
                        }
                    }
                }
                catch (Exception e)
                {
                    await AddLog.InsertAsync(e.Message, "AddIpList");
                }
            }
            return ip_list;
        }

        /// <summary>
        /// Garvatix
        /// </summary>
        /// <param name="exit"></param>
        /// <returns></returns>
        public static async Task<AuthRentalWCF> Key_Exchange(bool exit = true)
        {
            // Starts as a failed result and is only replaced once the login reply is decoded, so
            // any earlier failure returns status false.
            AuthRentalWCF authRentalWCF = new AuthRentalWCF() { status = false };
            //Рекомендованный сервер остаётся адресом этой попытки
            if (!isRecomend) Wcf.adress = ConnectSettings.adressList[ConnectSettings.adress_nomber];
            // Cleared at once, so only the single recursive call started by a recommendation skips
            // the list lookup.
            isRecomend = false;
            try
            {
                if (await Testconnect(Wcf.adress))
                {
                    await AddLog.InsertAsync("Статус сервера: OK", "Key_Exchange");
                    // Flag read by NextAdressAdd; it is set as soon as a server passes the test,
                    // before the key exchange itself has succeeded.
                    ConnectSettings.garvatix_connect = true;
                    RSAtoPHPCryptography rsa = new RSAtoPHPCryptography();
                    // A new RSA helper is built on every attempt, including recommended-server
                    // retries, from the shared certificate text.
                    rsa.LoadCertificateFromString(cert_strng);

                    if (!keysGenerated)
                    {
                        // Keys are generated only once per process, so a reconnect registers the
                        // same AES key and IV with the new server.
                        await aes.GenerateRandomKeys();
                        keysGenerated = true;
                    }

                    // The AES key and the IV are each RSA-encrypted on their own and then encoded
                    // as URL-safe Base64 before being sent.
                    string key = Utility.ToUrlSafeBase64(rsa.Encrypt(aes.EncryptionKey));
                    string iv = Utility.ToUrlSafeBase64(rsa.Encrypt(aes.EncryptionIV));

                    // StartNew with an async lambda gives a Task<Task<ResponseAnswer>>; Unwrap
                    // yields the inner request task, and ConfigureAwait(false) lets the method go
                    // on without returning to the caller's context. Most requests below use this
                    // same pattern.
                    ResponseAnswer result_key = await Task.Factory.StartNew(async () => await Wcf.Key_exchange(key, iv)).Unwrap().ConfigureAwait(false);

                    // Created up front so the catch below can call Error on it even when
                    // deserialization never ran.
                    KeyExchange keyExchange = new KeyExchange();
                    try
                    {
                        if (result_key.code == HttpStatusCode.OK)
                        {
                            // On OK the reply is plain JSON; a non-empty recommendedServer sends
                            // the whole exchange to that host instead.
                            keyExchange = JsonConvert.DeserializeObject<KeyExchange>(result_key.result);
                            if (!string.IsNullOrEmpty(keyExchange.recommendedServer))
                            {
                                await AddLog.InsertAsync($"Reconnect recommendedServer:{Wcf.adress}->https://{keyExchange.recommendedServer}", "Key_Exchange");
                                Wcf.adress = $"https://{keyExchange.recommendedServer}";
                                isRecomend = true;
                                return await Key_Exchange(exit);
                            }
                        }
                        else
                        {
                            await AddLog.InsertAsync($"Key_exchange cod={result_key.code}", "Key_Exchange");

                            // Thrown only to reach the catch below, which turns any failure in
                            // this block into one key-exchange exception.
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        // Non-OK codes and JSON errors alike end here and are rethrown as a single
                        // exception carrying keyExchange.error, which reaches the outer catch.
                        keyExchange.Error("Ошибка обмена ключами.");
                        throw new Exception(keyExchange.error);
                    }

                    try
                    {
                        // The server sends AESMessage encrypted with the key and IV it has just
                        // received; only a decryption that gives exactly AES OK shows that both
                        // sides hold the same key and IV.
                        if (await aes.Decrypt(keyExchange.AESMessage) != "AES OK")
                        {
                            throw new Exception($"Ошибка расшифровки ключей:{keyExchange.AESMessage}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed decryption and a wrong probe text both surface with the raw
                        // AESMessage in the message for the log.
                        throw new Exception($"Message:{keyExchange.AESMessage} error:{ex.Message}");
                    }

                    // Login payload built from the stored user fields; it is serialized to JSON
                    // and encrypted as a whole before sending.
                    SendAuthRentalWCF sendAuthRentalWCF = new SendAuthRentalWCF()
                    {
                        login = ConnectSettings.user.LoginUser,
                        password = ConnectSettings.user.PasswodUser,
                        mac = ConnectSettings.user.Mac,
                        proc = ConnectSettings.user.Sn_proc,
                        token = ConnectSettings.user.Token,
                        wmic = ConnectSettings.user.wmic,
                        auth_server_plus_token = ConnectSettings.user.AuthServerPlusToken,
                    };
                    // The JSON is encrypted first, inside the lambda, and Ath2 is then called with
                    // the ciphertext.
                    ResponseAnswer result_auth = await Task.Factory.StartNew(async () => await Wcf.Ath2(await aes.Encrypt(JsonConvert.SerializeObject(sendAuthRentalWCF)))).Unwrap().ConfigureAwait(false);
                    if (result_auth.code == HttpStatusCode.OK)
                    {
                        try
                        {
                            // Unlike the key-exchange reply, the login reply is AES-encrypted, so
                            // it is decrypted before JSON parsing.
                            string result_json = await aes.Decrypt(result_auth.result);
                            var dat = await Utility.JsonParser(result_json);
                            authRentalWCF = dat.ToObject<AuthRentalWCF>();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception($"Result:{result_auth.result} error:{ex.Message}");
                        }
                        // status false means the request itself failed and result false means the
                        // login was refused; both become exceptions carrying the server's error
                        // text.
                        if (!authRentalWCF.status)
                        {
                            throw new Exception(authRentalWCF.error);
                        }
                        if (authRentalWCF.result)
                        {
                            ConnectSettings.user.Verint = authRentalWCF.ver;
                            // int.Parse throws on a non-numeric id_user, which reaches the outer
                            // catch; the Id stored here is the value most later requests encrypt
                            // and send.
                            ConnectSettings.user.Id = int.Parse(authRentalWCF.id_user);
                            ConnectSettings.user.Confirmation = authRentalWCF.confirmation;
                            // Resets the session log id; Accaunt_check_ip_rental later fills it
                            // from id_insert_log and Timelost sends it.
                            ConnectSettings.user.id_insert_log = 0;
                            ConnectSettings.user.rkey = authRentalWCF.rkey;
                            ConnectSettings.user.garvatix_connect = true;
                        }
                        else
                        {
                            throw new Exception(authRentalWCF.error);
                        }
                    }
                    else
                    {
                        await AddLog.InsertAsync($"Ath2 cod={result_auth.code}", "Key_Exchange");
                        throw new Exception($"Ath2 cod={result_auth.code}");
                    }
                }
                else
                {
                    throw new Exception("Сервер GarvaTix не доступен");
                }
            }
            catch (Exception e)
            {
                // Every failure in the exchange ends here. With exit true, Exit.KillallAsyc is
                // asked to stop the program; with exit false, the error is dropped.
                if (exit) await Exit.KillallAsyc(e.Message, true, "Key_Exchange");
            }
            // With exit false, callers can only tell success from failure by checking status on
            // the returned object.
            return authRentalWCF;
        }

        /// <summary>
        /// Переподключение к серверу
        /// </summary>
        /// <returns></returns>
        public static async Task<Task> NextAdressReconect(bool exit = true)
        {
            // A reconnect runs only while ConnectSettings.garvatix_ClossConnect is false and
            // Exit.exit_now is not set; the other two branches stop the program only when exit is
            // true.
            if (!ConnectSettings.garvatix_ClossConnect)
            {
                if (!Exit.exit_now)
                {
                    // A new key exchange on the current address. With exit false a failure here is
                    // silent, and the session restore below still runs.
                    await Key_Exchange(exit);
                    // A non-null steamlogin means an account session was open before the drop, so
                    // the IP check is run again to reopen it, and its result replaces
                    // ConnectSettings.accaunt.
                    if (ConnectSettings.accaunt.steamlogin != null)
                    {
                        await AddLog.InsertAsync("Востановление сейсии.", "NextAdressReconect");
                        ConnectSettings.accaunt = await Accaunt_check_ip_rental(JsonConvert.SerializeObject(ConnectSettings.commandLine), Environment.MachineName, ConnectSettings.accaunt);
                    }
                }
                else
                {
                    if (exit) await Exit.KillallAsyc($"Exit now", false, "NextAdressReconect");
                }
            }
            else
            {
                if (exit) await Exit.KillallAsyc($"Не удалось установить соединение. Сервера недоступны.", true, "NextAdressReconect");
            }
            // An already completed Task is returned inside the outer Task, so awaiting the outer
            // task is all a caller needs.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Переключаемся на следующий сервер
        /// </summary>
        /// <returns></returns>
        public static async Task<Task> NextAdressAdd()
        {
            // Removes the address that just failed, found by the current index; adress_nomber
            // therefore has to be a valid index on entry.
            ConnectSettings.adressList.RemoveAt(ConnectSettings.adress_nomber);
            // Once every address has been removed, the method waits 5 seconds, writes a log entry
            // and rebuilds the list from the full Adress.adressList, so rotation starts over
            // instead of running out.
            if (ConnectSettings.adressList.Count == 0)
            {
                await Task.Delay(5000);
                await AddLog.InsertAsync("Нет связи с серверами GarvaTix", "NextAdressAdd");
                ConnectSettings.adressList = Adress.adressList.ToList();
            }
            Random rnd = new Random();
            // Random.Next(0, Count) returns an index from 0 to Count-1, so for three addresses it
            // is 0, 1 or 2. The chosen address becomes both the index Key_Exchange reads and the
            // current Wcf.adress.
            ConnectSettings.adress_nomber = rnd.Next(0, ConnectSettings.adressList.Count);
            if (ConnectSettings.adress_nomber < ConnectSettings.adressList.Count)
            {
                //Попробуем переключиться на следующий адрес
                await AddLog.InsertAsync($"Reconnect:{Wcf.adress}->{ConnectSettings.adressList[ConnectSettings.adress_nomber]}", "NextAdressAdd");
                Wcf.adress = ConnectSettings.adressList[ConnectSettings.adress_nomber];
            }
            else
            {
                //Все адреса обработаны
                if (ConnectSettings.garvatix_connect)
                {
                    //Я подключался на этих серверах
                    ConnectSettings.adress_nomber = 0;
                    ConnectSettings.garvatix_connect = false;
                    return await NextAdressAdd();
                }
                else
                {
                    //Я не подключался. Серверы недоступны
                    if (Exit.exit_program)
                    {
                        await Exit.KillallAsyc($"Нет связи с серверами GarvaTix", true, "NextAdressAdd");
                    }
                    else
                    {
                        await Task.Delay(5000);
                        await AddLog.InsertAsync("Нет связи с серверами GarvaTix", "NextAdressAdd");
                        ConnectSettings.adress_nomber = 0;
                        ConnectSettings.garvatix_connect = false;
                        return await NextAdressAdd();
                    }
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Registers the machine. Mac, processor, computer name and the user Id are each encrypted
        /// on their own before AddMacId, and the plain JSON reply is deserialized without checking
        /// the status code.
        /// </summary>
        public static async Task<ResultWcf> AddMacIp(string mac, string proc, string name_comp)
        {
            var result = await Task.Factory.StartNew(async () =>
            {
                string mac_encrypt = await aes.Encrypt(mac);
                string proc_encrypt = await aes.Encrypt(proc);
                string name_comp_encrypt = await aes.Encrypt(name_comp);
                string id_encrypt = await aes.Encrypt(ConnectSettings.user.Id);
                return await Wcf.AddMacId(mac_encrypt, proc_encrypt, name_comp_encrypt, id_encrypt);
            }).Unwrap().ConfigureAwait(false);
            var mac_result = JsonConvert.DeserializeObject<ResultWcf>(result.result);
            return mac_result;
        }

        /// <summary>
        /// Same request as AddMacIp, but the mac and processor values come from
        /// ConnectSettings.user rather than from parameters.
        /// </summary>
        public static async Task<ResultWcf> AddMacIp2(string name_comp)
        {
            var result = await Task.Factory.StartNew(async () =>
            {
                string mac_encrypt = await aes.Encrypt(ConnectSettings.user.Mac);
                string proc_encrypt = await aes.Encrypt(ConnectSettings.user.Sn_proc);
                string name_comp_encrypt = await aes.Encrypt(name_comp);
                string id_encrypt = await aes.Encrypt(ConnectSettings.user.Id);
                return await Wcf.AddMacId(mac_encrypt, proc_encrypt, name_comp_encrypt, id_encrypt);
            }).Unwrap().ConfigureAwait(false);
            var mac_result = JsonConvert.DeserializeObject<ResultWcf>(result.result);
            return mac_result;
        }

        /// <summary>
        /// Sends the user's Mac in the computer-name position as well, and passes true as the extra
        /// AddMacId argument.
        /// </summary>
        public static async Task<ResultWcf> AddMacAuthServer()
        {
            var result = await Task.Factory.StartNew(async () => await Wcf.AddMacId(await aes.Encrypt(ConnectSettings.user.Mac), await aes.Encrypt(ConnectSettings.user.Sn_proc), await aes.Encrypt(ConnectSettings.user.Mac), await aes.Encrypt(ConnectSettings.user.Id), true)).Unwrap().ConfigureAwait(false);
            var mac_result = JsonConvert.DeserializeObject<ResultWcf>(result.result);
            return mac_result;
        }


        /// <summary>
        /// Before encryption the claim gets a header line: for steamlogin u1, idgame 5 and claim
        /// text X, the server receives "u1 5", Environment.NewLine, then X. status and repetitions
        /// go out unencrypted, with defaults 0 and 920.
        /// </summary>
        public static async Task<ResultWcf> AddСlaim(string claim, int status = 0, int repetitions = 920)
        {
            claim = $"{ConnectSettings.accaunt.steamlogin} {ConnectSettings.commandLine.idgame}{Environment.NewLine}{claim}";
            var result = await Task.Factory.StartNew(async () => await Wcf.AddСlaim(await aes.Encrypt(claim), await aes.Encrypt(ConnectSettings.user.Id), status, repetitions)).Unwrap().ConfigureAwait(false);
            var claim_result = JsonConvert.DeserializeObject<ResultWcf>(result.result);
            return claim_result;
        }

        public static async Task<Account> GetOverplus(string idgame)
        {
            // idgame is sent in clear text; only the user Id is encrypted.
            var acc = await Task.Factory.StartNew(async () => await Wcf.GetOverplus(idgame, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);

            // The default with result 0 is returned unchanged, with no log entry, when the status
            // code is not OK.
            Account accaunt = new Account() { result = 0 };
            if (acc.code == HttpStatusCode.OK)
            {
                accaunt = JsonConvert.DeserializeObject<Account>(acc.result);
                // result 1 means an account was handed out; its fields are still encrypted and
                // DecryptAccaut decodes them in place. Any other value stops the program with a
                // message that every account for this game is in use.
                if (accaunt.result == 1)
                {
                    ////Расшифровка аккаунта
                    accaunt = await DecryptAccaut(accaunt);
                }
                else
                    await Exit.KillallAsyc("На данный момент все аккаунты на эту игру используются.Попробуйте позже", true, "GetOverplus");
            }

            return accaunt;
        }

        /// <summary>
        /// Builds an Account locally with no request: the numeric id is kept, and id_encrypt and
        /// id_steamlogin both receive an encryption of that id.
        /// </summary>
        public static async Task<Account> Coll_ac_free_select(int accountId)
        {
            Account accaunt = new Account
            {
                id = accountId,
                id_encrypt = await aes.Encrypt(accountId),
                id_steamlogin = await aes.Encrypt(accountId)
            };
            return accaunt;
        }

        /// <summary>
        /// String overload of the method above. int.Parse runs first and throws for a non-numeric
        /// id, and the string itself, not the parsed number, is what gets encrypted.
        /// </summary>
        public static async Task<Account> Coll_ac_free_select(string accountId)
        {
            Account accaunt = new Account
            {
                id = int.Parse(accountId),
                id_encrypt = await aes.Encrypt(accountId),
                id_steamlogin = await aes.Encrypt(accountId)
            };
            return accaunt;
        }

        /// <summary>
        /// Аккаунт для фарма
        /// </summary>
        /// <param name="idgame"></param>
        /// <returns></returns>
        public static async Task<Account> Only_my_acc(string idgame, int farm = 0, bool gameguard = false)
        {
            Account accaunt = new Account();
            try
            {
                // All four arguments are encrypted; gameguard is turned into 1 or 0 first.
                var result = await Task.Factory.StartNew(async () => await Wcf.Only_my_acc(await aes.Encrypt(idgame), await aes.Encrypt(ConnectSettings.user.Id), await aes.Encrypt(farm), await aes.Encrypt(gameguard ? 1 : 0))).Unwrap().ConfigureAwait(false);

                if (result.code == HttpStatusCode.OK)
                {
                    var dat = await Utility.JsonParser(result.result);
                    AccountData data_par = dat.ToObject<AccountData>();

                    // The reply is plain JSON: status reports whether the request ran, and result
                    // whether an account was assigned.
                    accaunt.status = data_par.status;
                    if (data_par.status)
                    {
                        if (data_par.result)
                        {
                            accaunt.result = 1;
                            accaunt.status = data_par.status;
                            // id_steamlogin takes the same id_encrypt value, steamlogin is
                            // decrypted here, and steampass stays in its encrypted form.
                            accaunt.id_encrypt = data_par.Account.id_encrypt;
                            accaunt.id_steamlogin = data_par.Account.id_encrypt;
                            accaunt.steamlogin = await aes.Decrypt(data_par.Account.steamlogin);
                            accaunt.steampass = data_par.Account.steampass;
                        }
                        else
                        {
                            // Only the no-free-accounts error text gives null, which lets a caller
                            // tell an empty pool from a failure; every other error is thrown and
                            // goes to the kill path below. Callers must check for null.
                            if (data_par.error.Contains("Нет свободных аккаунтов"))
                            {
                                accaunt = null;
                            }
                            else
                            {
                                throw new Exception(data_par.error);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(data_par.error);
                    }
                }
                else
                {
                    throw new Exception($"Status code={result.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "Only_my_acc");
                await Exit.KillallAsyc(ex.Message, true, "Only_my_acc");
            }
            return accaunt;
        }

        /// <summary>
        /// Decodes an account in place and returns the same instance: id_encrypt is first
        /// overwritten with id_steamlogin, then login, password, owner and api_steam_id are
        /// AES-decrypted.
        /// </summary>
        public static async Task<Account> DecryptAccaut(Account accaunt)
        {
            accaunt.id_encrypt = accaunt.id_steamlogin;
            accaunt.steamlogin = await aes.Decrypt(accaunt.steamlogin);
            accaunt.steampass = await aes.Decrypt(accaunt.steampass);
            accaunt.owner = await aes.Decrypt(accaunt.owner);
            accaunt.api_steam_id = await aes.Decrypt(accaunt.api_steam_id);


            return accaunt;
        }

        /// <summary>
        /// Linked-account variant: it decrypts login, password and name_acc and leaves the id
        /// fields as they are.
        /// </summary>
        private static async Task<Account> DecryptAccautLink(Account accaunt)
        {
            accaunt.steamlogin = await aes.Decrypt(accaunt.steamlogin);
            accaunt.steampass = await aes.Decrypt(accaunt.steampass);
            accaunt.name_acc = await aes.Decrypt(accaunt.name_acc);
            return accaunt;
        }

        /// <summary>
        /// Gives callers that hold server-encrypted text access to the shared AES session.
        /// </summary>
        public static async Task<string> DecryptString(string text)
        {
            return await aes.Decrypt(text);
        }

        public static async Task<GameLaunch> ExeList(string idgame)
        {
            GameLaunch gameLaunch = new GameLaunch();

            try
            {
                // idgame is sent in clear text; the whole reply body is encrypted and is decrypted
                // before parsing.
                ResponseAnswer exe = await Task.Factory.StartNew(async () => await Wcf.Exelist(idgame, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (exe.code == HttpStatusCode.OK)
                {
                    string result_json = await aes.Decrypt(exe.result);
                    gameLaunch = JsonConvert.DeserializeObject<GameLaunch>(result_json);
                    // The game id comes from the argument rather than the reply, and a missing or
                    // empty version becomes the string 0.
                    gameLaunch.idgame = idgame;
                    if (string.IsNullOrEmpty(gameLaunch.version)) gameLaunch.version = "0";
                }
                else
                {
                    throw new Exception($"Status code={exe.code}");
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the program; the empty GameLaunch created above is what is
                // returned if the kill call comes back.
                await Exit.KillallAsyc(ex.Message, true, "ExeList");
            }

            return gameLaunch;
        }

        public static async Task<Account> GetAccounts_link(string platform)
        {
            // The reply is plain JSON with encrypted fields inside.
            var acc = await Task.Factory.StartNew(async () => await Wcf.AccountSecondary(await aes.Encrypt(platform), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            Account accaunt = new Account() { result = 0 };
            if (acc.code == HttpStatusCode.OK)
            {
                accaunt = JsonConvert.DeserializeObject<Account>(acc.result);

                // Decryption runs before status is checked, so it is tried even on a failed reply;
                // result 1 and is_secondary are set only when status is true.
                accaunt = await DecryptAccautLink(accaunt);
                if (accaunt.status)
                {
                    accaunt.result = 1;
                    accaunt.is_secondary = true;
                }
            }
            else
            {
                // A non-OK status is only logged, and the default with result 0 is returned.
                await AddLog.InsertAsync($"Status code={acc.code}", "GetAccounts_link");
            }

            return accaunt;
        }

        public static async Task ConectClose()
        {
            try
            {
                Random rnd = new Random();
                // A random pause of 0 to 999 ms comes before the checks.
                await Task.Delay(rnd.Next(0, 1000)).ConfigureAwait(false);
                // The close request needs a user who is logged in with garvatix_connect set;
                // run_close is set first so later calls skip the request.
                if (!run_close && ConnectSettings.user != null && ConnectSettings.user.garvatix_connect)
                {
                    run_close = true;
                    // Exit.garvatix_ClossConnect becomes true only when the server confirms with
                    // status 1, so a failed close leaves it false.
                    if (!Exit.garvatix_ClossConnect)
                    {
                        var res = await Task.Factory.StartNew(async () => await Wcf.ClossConnect(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                        if (res.code == HttpStatusCode.OK)
                        {
                            // An empty body with an OK code is logged as a failed close with
                            // status 0.
                            if (!string.IsNullOrEmpty(res.result))
                            {
                                var result = JsonConvert.DeserializeObject<ResultWcf>(res.result);
                                if (result.status == 1)
                                {
                                    Exit.garvatix_ClossConnect = true;
                                }
                                await AddLog.InsertAsync($"Closing connect-{result.status}", "ConectClose");

                            }
                            else
                            {
                                await AddLog.InsertAsync("Closing connect-0", "ConectClose");
                            }
                        }
                        else
                        {
                            await AddLog.InsertAsync($"Status code={res.code}", "ConectClose");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including decryption and JSON errors, is only logged; closing
                // never stops the program from here.
                await AddLog.InsertAsync($"Closing connect-0 error:{ex.Message}", "ConectClose");
            }
        }

        /// <summary>
        /// Проверки мультиаккаунтов
        /// </summary>
        /// <param name="steamlogin_id"></param>
        /// <returns></returns>
        public static async Task Accaunt_check_rental(string steamlogin_id)
        {
            try
            {
                // steamlogin_id is sent as given, without encryption.
                var result = await Task.Factory.StartNew(async () => await Wcf.Accaunt_check(steamlogin_id, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (result.code == HttpStatusCode.OK)
                {
                    Accaunt_check data_par = (Accaunt_check)await Utility.JsonParser(result.result, typeof(Accaunt_check));
                    if (data_par.status)
                    {
                        // result 0 means the account is already taken and stops the program; any
                        // other result lets the caller go on.
                        if (data_par.result == 0)
                        {
                            await Exit.KillallAsyc("Этот аккаунт уже занят.", true, "Accaunt_check_rental");
                        }
                    }
                    else
                    {
                        // A false status, like a non-OK code, becomes an exception that also ends
                        // in the kill path.
                        throw new Exception("Ошибка выполения скрипта: accaunt_check. Status=0");
                    }
                }
                else
                {
                    throw new Exception($"Status code={result.code}");
                }
            }
            catch (Exception ex)
            {
                await Exit.KillallAsyc(ex.Message, true, "Accaunt_check_rental");
            }
        }

        /// <summary>
        /// Проверки ip
        /// </summary>
        /// <param name="commandLine"></param>
        /// <param name="compname"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static async Task<Account> Accaunt_check_ip_rental(string commandLine, string compname, Account result)
        {
            // Features get defaults of rtb 0 and twostep false before the request, so a failed
            // check still returns a non-null features object.
            result.features = new Features() { rtb = 0, twostep = false };
            try
            {
                // The account id is read from ConnectSettings.accaunt, not from the result
                // parameter; the command line and computer name are encrypted as given.
                var result_task = await Task.Factory.StartNew(async () => await Wcf.Accaunt_check_ip(await aes.Encrypt(commandLine), await aes.Encrypt(compname), await aes.Encrypt(ConnectSettings.accaunt.id), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (result_task.code == HttpStatusCode.OK)
                {
                    // The reply body is AES-encrypted and is decrypted before parsing.
                    string result_json = await aes.Decrypt(result_task.result);
                    var dat = await Utility.JsonParser(result_json);
                    AccountData data_par = dat.ToObject<AccountData>();
                    if (data_par.status)
                    {
                        if (!data_par.result)
                        {
                            await Exit.KillallAsyc(data_par.error, true, "Accaunt_check_ip_rental");
                        }
                        // id_insert_log has to parse as an int. It becomes the session id that
                        // Timelost later sends, and only then are the account fields copied into
                        // result.
                        if (int.TryParse(data_par.id_insert_log, out int id_sesion))
                        {
                            ConnectSettings.user.id_insert_log = id_sesion;
                            // int.Parse throws on a non-numeric id_steamlogin, which sends control
                            // to the kill path below.
                            result.id = int.Parse(data_par.Account.id_steamlogin);
                            result.steamlogin = data_par.Account.steamlogin;
                            result.steampass = data_par.Account.steampass;
                            result.owner = data_par.Account.owner;
                            result.cibercafe = data_par.Account.cibercafe;
                            result.api_steam_id = data_par.Account.api_steam_id;
                            result.pin = data_par.Account.pin;
                            // features replaces the defaults set at the top; the other account
                            // fields are copied exactly as they appear in the decrypted reply.
                            result.features = data_par.Account.features;

                            await AddLog.InsertAsync($"Login:{result.steamlogin}", "Accaunt_check_ip_rental");
                        }
                        else
                            throw new Exception("Ошибка создания сейсии");
                    }
                    else
                    {
                        throw new Exception($"Status code={result_task.code}");
                    }
                }
                else
                {
                    throw new Exception("Ошибка выполения скрипта: accaunt_check_ip. Status=0");
                }
            }
            catch (Exception ex)
            {
                // Every error stops the program; result still returns with its defaults or with
                // whatever was copied before the failure.
                await Exit.KillallAsyc(ex.Message, true, "Accaunt_check_ip_rental");
            }
            return result;
        }

        public static async Task Nolicence(string idgame)
        {
            try
            {
                // With farm equal to 1 no request is made and the event is only logged; otherwise
                // the Nolicence request is sent with idgame in clear text.
                if (ConnectSettings.commandLine.farm != 1)
                {
                    var result_task = await Task.Factory.StartNew(async () => await Wcf.Nolicence(idgame, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                    if (result_task.code == HttpStatusCode.OK)
                    {
                        BaseResponse data_par = (BaseResponse)await Utility.JsonParser(result_task.result, typeof(BaseResponse));

                        if (!data_par.status)
                        {
                            throw new Exception("Ошибка выполения скрипта: Nolicence. Status=0");
                        }
                    }
                    else
                    {
                        throw new Exception($"Status code={result_task.code}");
                    }
                }
                else
                {
                    await AddLog.InsertAsync("Аккаунты для фарма закончились", "Nolicence");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers never get an exception from this method.
                await AddLog.InsertAsync($"Error:{ex.Message}", "Nolicence");
            }
        }

        /// <summary>
        /// Unlike most methods here, this one has no catch: a non-OK code, a false status or a
        /// missing status field all reach the caller as exceptions.
        /// </summary>
        public static async Task SendNewPass(string steampass_new)
        {
            var result = await Task.Factory.StartNew(async () => await Wcf.SendNewPass(await aes.Encrypt(steampass_new), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            if (result.code == HttpStatusCode.OK)
            {
                var data_par = await Utility.JsonParser(result.result);
                if ((bool)data_par["status"])
                {
                    await AddLog.InsertAsync("Set password-ok", "SendNewPass");
                }
                else
                {
                    throw new Exception("Ошибка выполения скрипта: SendNewPass. Status=0");
                }
            }
            else
            {
                throw new Exception($"Status code={result.code}");
            }
        }

        /// <summary>
        /// Получить список игр
        /// </summary>
        /// <returns></returns>
        public static async Task<string> Gamelist()
        {
            // Returns the raw reply body without checking the status code or the JSON.
            var result = await Task.Factory.StartNew(async () => await Wcf.Gamelist(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            return result.result;
        }

        public static async Task<List<GameLaunch>> Gamelist2()
        {
            var result = new List<GameLaunch>();
            // No user Id is sent for this list; the encrypted body is decrypted and parsed into
            // GetGameList.
            var result_encript = await Task.Factory.StartNew(async () => await Wcf.Gamelist2()).Unwrap().ConfigureAwait(false);

            if (result_encript.code == HttpStatusCode.OK)
            {
                string result_json = await aes.Decrypt(result_encript.result);
                var dat = await Utility.JsonParser(result_json);
                var data_par = dat.ToObject<GetGameList>();
                // A false status is thrown to the caller with the server's error text, and so is a
                // non-OK code.
                if (!data_par.status)
                {
                    throw new Exception(data_par.error);
                }
                result = data_par.gameList;
            }
            else
            {
                throw new Exception($"Status code={result_encript.code}");
            }
            return result;
        }

        /// <summary>
        /// Same flow as Gamelist2, against the Gamelist3 request.
        /// </summary>
        public static async Task<List<GameLaunch>> Gamelist3()
        {
            var result = new List<GameLaunch>();
            var result_encript = await Task.Factory.StartNew(async () => await Wcf.Gamelist3()).Unwrap().ConfigureAwait(false);

            if (result_encript.code == HttpStatusCode.OK)
            {

                string result_json = await aes.Decrypt(result_encript.result);
                var dat = await Utility.JsonParser(result_json);
                var data_par = dat.ToObject<GetGameList>();
                if (!data_par.status)
                {
                    throw new Exception(data_par.error);
                }
                result = data_par.gameList;
            }
            else
            {
                throw new Exception($"Status code={result_encript.code}");
            }
            return result;
        }

        public static async Task<string> SteamGuard(string mes)
        {
            ResponseAnswer responseAnswer = new ResponseAnswer();
            try
            {
                // The user Id and the message are both encrypted.
                responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SteamGuard(await aes.Encrypt(ConnectSettings.user.Id), await aes.Encrypt(mes))).Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                }
                else
                {
                    // responseAnswer is already assigned when a non-OK code is thrown, so its body
                    // is still returned after logging; only a failure inside the request leaves
                    // the empty ResponseAnswer from above.
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "SteamGuard");
            }
            return responseAnswer.result;
        }

        public static async Task<string> SteamGuardBAN(string mes)
        {
            ResponseAnswer responseAnswer = new ResponseAnswer();
            try
            {
                // The status code is not checked: whatever body comes back is returned, and a
                // failed request leaves the empty default.
                responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SteamGuardBAN(await aes.Encrypt(ConnectSettings.user.Id), await aes.Encrypt(mes))).Unwrap().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "SteamGuardBAN");
            }
            return responseAnswer.result;
        }

        /// <summary>
        /// Returns the server's mails field on success, an empty string on errors or a missing
        /// account id, and error_imap once mail errors repeat while Exit.exit_program is false.
        /// </summary>
        public static async Task<string> GetMail(bool delete, bool secondary = false, bool no_mobile = false)
        {
            try
            {
                await AddLog.InsertAsync($"no_mobile={no_mobile}", "GetMail");
                // delete, secondary and no_mobile are sent as plain values; only the user Id is
                // encrypted.
                var result_ans = await Task.Factory.StartNew(async () => await Wcf.GetMail(delete, secondary, no_mobile, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (result_ans.code == HttpStatusCode.OK)
                {
                    var dat = await Utility.JsonParser(result_ans.result);

                    ResultGetmailCod data_par = dat.ToObject<ResultGetmailCod>();
                    if (data_par.status)
                    {
                        // The imap_error flag on a successful reply starts the retry logic; the
                        // text No account id instead triggers a reconnect and an empty result, and
                        // leaves the counter as it is.
                        if (data_par.imap_error)
                        {
                            if (data_par.error == "No account id")
                            {
                                await NextAdressReconect();
                                return "";
                            }

                            // The counter is static and shared across calls. The first and second
                            // consecutive errors retry after one second (counter 1, then 2), and
                            // the third returns without a retry. Only a clean reply resets it, so
                            // any further error also skips the retry.
                            imap_error++;
                            await AddLog.InsertAsync($"imap_error:{data_par.error}", "GetMail");
                            if (imap_error < 3)
                            {
                                await Task.Delay(1000);
                                return await GetMail(delete, secondary, no_mobile);
                            }
                            else
                            {
                                if (Exit.exit_program)
                                {
                                    // Before the program stops, the error is reported twice,
                                    // through SendAuthError and SteamGuardBAN.
                                    await SendAuthError($"imap_error:{data_par.error}");
                                    await SteamGuardBAN($"imap_error:{data_par.error}");
                                    await Exit.KillallAsyc(data_par.error, true, "GetMail");
                                }
                                else
                                {
                                    return "error_imap";
                                }
                            }

                        }
                        else imap_error = 0;
                        // A clean reply resets the counter on the line above, and the mails text
                        // is returned as received.
                        return data_par.mails;
                    }
                    else
                    {
                        // Either of these two session error texts leads to a full reconnect
                        // through NextAdressReconect, after which the same request is repeated,
                        // with no limit on repeats.
                        if (data_par.error == "No SESSION key" || data_par.error == "No SESSION key in redis")
                        {
                            await NextAdressReconect();
                            return await GetMail(delete, secondary, no_mobile);
                        }
                        else
                        {
                            // Other errors stop the program and then throw, and the catch below
                            // turns that into a log entry and an empty string.
                            await Exit.KillallAsyc(data_par.error, true, "GetMail");
                            throw new Exception(result_ans.result);
                        }
                    }
                }
                else
                {
                    throw new Exception($"Status code={result_ans.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "GetMail");
                return "";
            }
        }

        public static async Task<string> GetPubgCod()
        {
            try
            {
                await AddLog.InsertAsync($"GetCod", "GetPubgCod");
                // Same error handling as GetMail but without the retry counter: any imap error
                // either reports and stops the program or returns error_imap.
                var result_ans = await Task.Factory.StartNew(async () => await Wcf.GetPubgCod(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (result_ans.code == HttpStatusCode.OK)
                {
                    var dat = await Utility.JsonParser(result_ans.result);

                    ResultGetmailCod data_par = dat.ToObject<ResultGetmailCod>();
                    if (data_par.status)
                    {
                        if (data_par.imap_error)
                        {
                            if (Exit.exit_program)
                            {
                                await SendAuthError($"getpubgcod_error:{data_par.error}");
                                await SteamGuardBAN($"getpubgcod_error:{data_par.error}");
                                await Exit.KillallAsyc(data_par.error, true, "GetPubgCod");
                            }
                            else
                            {
                                return "error_imap";
                            }
                        }
                        return data_par.mails;
                    }
                    else
                    {
                        if (data_par.error == "No SESSION key" || data_par.error == "No SESSION key in redis")
                        {
                            // Session errors reconnect and repeat the request with no limit.
                            await NextAdressReconect();
                            return await GetPubgCod();
                        }
                        else
                        {
                            await Exit.KillallAsyc(data_par.error, true, "GetPubgCod");
                            throw new Exception(result_ans.result);
                        }
                    }
                }
                else
                {
                    throw new Exception($"Status code={result_ans.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "GetPubgCod");
                return "";
            }
        }


        public static async Task<string> DoubleAuthorization()
        {
            // The status code is not checked; the body is returned as received.
            var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.DoubleAuthorization(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            if (responseAnswer.code == HttpStatusCode.OK)
            {
            }
            else
            {
            }

            return responseAnswer.result;
        }

        public static async Task AttentionCheats()
        {
            try
            {
                // Nothing is read from the reply; a non-OK code is only logged.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.AttentionCheats(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "AttentionCheats");
            }
        }

        public static async Task Ban_in(string dateban, string reason_ban)
        {
            try
            {
                // dateban is sent in clear text, while the reason and the user Id are encrypted;
                // failures are only logged.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Ban_in(dateban, await aes.Encrypt(reason_ban), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "Ban_in");
            }
        }

        public static async Task SendAuthError(string auth_error)
        {
            try
            {
                // GetMail and GetPubgCod also call this before stopping; failures are only logged,
                // so their shutdown goes on.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SendAuthError(await aes.Encrypt(auth_error), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "SendAuthError");
            }
        }

        public static async Task<string> SetNewVersion(string new_ver, string id_game)
        {
            // new_ver and id_game are sent in clear text, and the raw body is returned without
            // checks.
            var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SetNewVersion(new_ver, id_game, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            return responseAnswer.result;

        }

        public static async Task<Timelost> Timelost(string idgame, int? id, string resultAuth)
        {
            // The defaults notime 0 and bilingtime -1 are what the caller gets when the request
            // fails, returns null or returns a non-OK code.
            Timelost data_par = new Timelost { notime = 0, bilingtime = -1 };
            try
            {
                // Five encrypted values: the session log id set by Accaunt_check_ip_rental, the
                // user Id, idgame, id and resultAuth. A null id becomes an empty string through
                // Nullable ToString before encryption.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Timelost(
                    await aes.Encrypt(ConnectSettings.user.id_insert_log),
                    await aes.Encrypt(ConnectSettings.user.Id),
                    await aes.Encrypt(idgame),
                    await aes.Encrypt(id.ToString()),
                    await aes.Encrypt(resultAuth)
                    )).Unwrap().ConfigureAwait(false);

                if (responseAnswer != null)
                {
                    if (responseAnswer.code == HttpStatusCode.OK)
                    {
                        var dat = await Utility.JsonParser(responseAnswer.result);

                        data_par = dat.ToObject<Timelost>();
                        if (data_par.status)
                        {
                            // Only login_user is encrypted inside an otherwise plain JSON reply.
                            data_par.login_user = await aes.Decrypt(data_par.login_user);
                        }
                        else
                        {
                            if (data_par.error == "No SESSION key" || data_par.error == "No SESSION key in redis")
                            {
                                // Reconnects with exit false, so a failed key exchange does not
                                // stop the program here, and then repeats the request with no
                                // limit.
                                await NextAdressReconect(false);
                                return await Timelost(idgame, id, resultAuth);
                            }
                            else
                            {
                                // Any other server error stops the program.
                                await Exit.KillallAsyc(data_par.error, true, "Timelost");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "Timelost");
            }
            return data_par;
        }

        public static async Task<List<Account>> Coll_ac_free2(string idgame, int farm = 0, bool gameguard = false, string region = "")
        {
            List<Account> resultAccList = new List<Account>();
            try
            {
                // No user Id is sent; all four filters are encrypted, including region, which is
                // empty by default.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Coll_ac_free2(await aes.Encrypt(idgame), await aes.Encrypt(farm), await aes.Encrypt(gameguard ? 1 : 0), await aes.Encrypt(region))).Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    string result_json = await aes.Decrypt(responseAnswer.result);
                    var dat = await Utility.JsonParser(result_json);
                    var data_par = dat.ToObject<AccountFree2>();

                    if (data_par.status)
                    {
                        // A successful reply also updates shared game state: real_idgame takes the
                        // game id reported by the server.
                        ConnectSettings.gameLaunch.real_idgame = data_par.game_real;
                        var blockGame = new List<string>() { "730p", "147588" };
                        // is_prime_block is true only when the requested idgame is one of the two
                        // listed ids and the server reports a different real game; if the two ids
                        // match, or the id is not listed, it is false.
                        ConnectSettings.gameLaunch.is_prime_block = blockGame.Contains(ConnectSettings.gameLaunch.idgame) && ConnectSettings.gameLaunch.idgame != data_par.game_real;
                        resultAccList = data_par.tables;
                    }
                    else
                    {
                        // A false status is logged and an empty list is returned; other failures
                        // are logged by the catch below.
                        await AddLog.InsertAsync($"{data_par.error}", "Coll_ac_free2");
                    }
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"{ex.Message}", "Coll_ac_free2");
            }
            return resultAccList;
        }

        public static async Task<bool> Launch_game(string enule_json)
        {
            // enule_json is encrypted as given. Only the status flag of the plain JSON reply is
            // returned, and a non-OK code gives false.
            var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Launch_game(await aes.Encrypt(ConnectSettings.user.Id), await aes.Encrypt(enule_json))).Unwrap().ConfigureAwait(false);

            if (responseAnswer.code == HttpStatusCode.OK)
            {
                var dat = await Utility.JsonParser(responseAnswer.result);
                var data_par = dat.ToObject<LaunchGame>();
                return data_par.status;
            }
            return false;
        }

        public static async Task<bool> BoxReceived()
        {
            // Reuses the LaunchGame model to read the status flag, and also gives false on a
            // non-OK code.
            var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.BoxReceived(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);

            if (responseAnswer.code == HttpStatusCode.OK)
            {
                var dat = await Utility.JsonParser(responseAnswer.result);
                var data_par = dat.ToObject<LaunchGame>();
                return data_par.status;
            }
            return false;
        }

        /// <summary>
        /// Returns a server time as local text, or an empty string when status is false or the code
        /// is not OK.
        /// </summary>
        public static async Task<string> GetFirstFreeGame(string idgame)
        {
            string result = "";
            var responseAnswer = await Task.Factory.StartNew(async () =>
                   await Wcf.GetFirstFreeGame(await aes.Encrypt(ConnectSettings.user.Id), await aes.Encrypt(idgame))
            ).Unwrap().ConfigureAwait(false);

            if (responseAnswer.code == HttpStatusCode.OK)
            {
                var dat = await Utility.JsonParser(responseAnswer.result);
                var data_par = dat.ToObject<ResultResponse>();
                if (data_par.status)
                {
                    // data has to match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws to the
                    // caller, since there is no catch here; the text is read as UTC.
                    DateTime date_utc = DateTime.ParseExact(data_par.data, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
                    DateTime time = TimeZoneInfo.ConvertTime(date_utc, TimeZoneInfo.Local);
                    // Formatted with the current culture's full month name; for example, a UTC
                    // time of 12:00 shows as 15:00 on a machine three hours ahead.
                    result = time.ToString("dd MMMM HH:mm");
                }
                return result;
            }
            return result;
        }
        /// <summary>
        /// Unlike Testconnect, this returns the raw body and throws on a non-OK code; it also sets
        /// Wcf.adress to the address being tested.
        /// </summary>
        public static async Task<string> Testconnect_data(string adress)
        {
            Wcf.adress = adress;
            var responseAnswer = await Wcf.Test_Connect();
            if (responseAnswer.code == HttpStatusCode.OK)
            {

                return responseAnswer.result;
            }
            else
            {
                throw new Exception($"Status code={responseAnswer.code}");
            }
        }
        /// <summary>
        /// Returns an index into Adress.adressList, not into ConnectSettings.adressList, or null
        /// when no server qualifies. Because Testconnect_data writes Wcf.adress, after the loop
        /// Wcf.adress holds the last address that answered the ping, not necessarily the best one.
        /// </summary>
        public static async Task<int?> GetBestServer()
        {
            int? result_server = default;
            // With a starting value of 100, a server reporting an alltime of 100 or more is never
            // chosen.
            float best_time = 100;
            for (var i = 0; i < Adress.adressList.Length; i++)
            {
                bool result = false;
                float alltime = 0;
                try
                {
                    // A server has to answer an ICMP ping before its test endpoint is queried.
                    if (await PingServers(new Uri(Adress.adressList[i])))
                    {
                        string result_json = await Testconnect_data(Adress.adressList[i]);
                        var data_par = await Utility.JsonParser(result_json);
                        result = (bool)data_par["status"];
                        if (result)
                        {
                            alltime = (float)data_par["alltime"];
                            // Only a strictly lower time wins, so on a tie the earlier index
                            // stays: times 0.4, 0.2 and 0.2 pick index 1.
                            if (alltime < best_time)
                            {
                                best_time = alltime;
                                result_server = i;
                            }
                        }
                    }
                }
                catch (Exception er)
                {
                    // An unreachable server or a malformed reply is logged, and the loop moves on
                    // to the next address.
                    await AddLog.InsertAsync(er.Message, "GetBestServer");
                }
            }
            return result_server;
        }
        private static async Task<bool> PingServers(Uri adr)
        {
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                // Ping.Send is synchronous, so each check blocks the calling thread until a reply
                // arrives or the default timeout passes; only the host part of the URI is pinged.
                System.Net.NetworkInformation.PingReply pingresult = ping.Send(adr.Host);
                if (pingresult.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    await AddLog.InsertAsync($"ping {adr.Host} true", "PingServers");
                    return true;
                }
            }
            catch (Exception er)
            {
                await AddLog.InsertAsync(er.Message, "PingServers");
            }
            // Any status other than Success, or an exception such as an unresolvable host, counts
            // as unreachable.
            return false;
        }

        public static async Task<bool> IsNeedRescanInventory(string apiSteamId, string rankCS, string profileRankCS, long unixTimeUpdateInventory = 0)
        {
            bool result = false;
            try
            {
                // The three inventory values and the timestamp are sent in clear text; only the
                // user Id is encrypted.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.IsNeedRescanInventory(apiSteamId, rankCS, profileRankCS, unixTimeUpdateInventory, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    var data_par = await Utility.JsonParser(responseAnswer.result);
                    if ((bool)data_par["status"])
                    {                        // json показывает статус успеха выполнения запроса
                                              // json содержит необходимость скана инвентаря
                        GarvaTixApi garvaTixApi = new GarvaTixApi();                        
                        // The reply's result token is passed as text to GarvaTixApi, whose answer
                        // decides whether a rescan is needed; a false status leaves the result
                        // false.
                        result = await garvaTixApi.IsNeedRescanInventory($"{data_par["result"]}");
                    }
                    return result;
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-OK code, returns false after logging.
                await AddLog.InsertAsync($"Error:{ex.Message}", "IsNeedRescanInventory");
                return result;
            }
        }

        public static async Task<AddInventoryItems> AddInventoryItems(string apiSteamId, string inventoryJson, string walletBalance = "")
        {
            // When the request fails, these zero defaults are returned with error set to the
            // exception message.
            AddInventoryItems data_par = new AddInventoryItems { add_inventory = 0, drop_rank = 0 };
            try
            {
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.AddInventoryItems(apiSteamId, inventoryJson, walletBalance, await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    string result_json = responseAnswer.result;
                    // The full raw reply is logged before parsing.
                    await AddLog.InsertAsync(result_json, "AddInventoryItems");
                    var dat = await Utility.JsonParser(result_json);
                    data_par = dat.ToObject<AddInventoryItems>();
                    
                    return data_par;
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "AddInventoryItems");
                data_par.error = ex.Message;
                return data_par;
            }
        }

        /// <summary>
        /// Получить расширения, которые не будут отрабатывать RG
        /// </summary>
        /// <returns></returns>
        public static async Task<List<string>> GetIgnorProcess(int count)
        {
            try
            {
                var result = new List<string>();


                // count and the user Id are encrypted; the reply is plain JSON whose result is one
                // comma-separated string.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.GetIgnorProcess(await aes.Encrypt(count), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);



                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    var data_par = await Utility.JsonParser(responseAnswer.result);
                    if ((bool)data_par["status"])
                    {
                        if (!string.IsNullOrEmpty((string)data_par["result"]))
                        {
                            var list = (string)data_par["result"];
                            // Split keeps empty pieces and does not trim: a,,b gives three items
                            // (a, an empty string, b), and "a, b" gives a and " b".
                            string[] items = list.Split(',');
                            foreach (var item in items)
                            {
                                result.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // A false status gives an empty list, the same as an empty result or any
                        // failure.
                        result = new List<string>();
                    }
                    return result;
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "GetIgnorProcess");
                return new List<string>();
            }
        }

        /// <summary>
        /// Отправить процессы
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SendProcess(string processList)
        {
            try
            {
                // processList is sent as one encrypted string; only the status flag is reported,
                // and every failure, including a non-OK code, returns false.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SendProcess(await aes.Encrypt(processList), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    var data_par = await Utility.JsonParser(responseAnswer.result);
                    if ((bool)data_par["status"])
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "SendProcess");
                return false;
            }
        }

        /// <summary>
        /// Получить расширения, которые не будут отрабатывать RG
        /// </summary>
        /// <returns></returns>
        public static async Task<List<string>> GetIgnorFiles(int count)
        {
            try
            {
                var result = new List<string>();


                // Same flow as GetIgnorProcess, against the file request.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.GetIgnorFiles(await aes.Encrypt(count), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    var data_par = await Utility.JsonParser(responseAnswer.result);
                    if ((bool)data_par["status"])
                    {
                        if (!string.IsNullOrEmpty((string)data_par["result"]))
                        {
                            var list = (string)data_par["result"];
                            string[] items = list.Split(',');
                            foreach (var item in items)
                            {
                                result.Add(item);
                            }
                        }
                    }
                    else
                    {
                        result = new List<string>();
                    }
                    return result;
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "GetIgnorFiles");
                return new List<string>();
            }
        }

        /// <summary>
        /// Отправить файлы
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SendFiles(string processList)
        {
            try
            {
                // Mirrors SendProcess; the failure log entry also includes the current server
                // address.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SendFiles(await aes.Encrypt(processList), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    var data_par = await Utility.JsonParser(responseAnswer.result);
                    if ((bool)data_par["status"])
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"{Wcf.adress}Error:{ex.Message}", "SendFiles");
                return false;
            }
        }
        public static async Task<string> GameList()
        {
            // Returns the raw body without checks; it calls Wcf.GameList, a different method from
            // the one Gamelist calls.
            var result = await Task.Factory.StartNew(async () => await Wcf.GameList(await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
            return result.result;
        }

        public static async Task<string> Get_socialclub_key(string login_social)
        {
            try
            {
                // The status code is not checked before parsing; a body that is not JSON ends in
                // the catch and an empty string.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Get_socialclub_key(await aes.Encrypt(login_social), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);
                var dat = await Utility.JsonParser(responseAnswer.result);
                var data_par = dat.ToObject<ResultResponse>();

                // On success the text in data is returned; a false status is logged with the
                // server's error.
                if (data_par.status)
                {
                    return data_par.data;
                }
                else
                {
                    await AddLog.InsertAsync(data_par.error, "Get_socialclub_key");
                    return "";
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "Get_socialclub_key");
                return "";
            }
        }
        public static async Task<bool> Remove_socialclub_key(string login_social)
        {
            try
            {
                // Same flow as Get_socialclub_key, reduced to true or false.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.Remove_socialclub_key(await aes.Encrypt(login_social), await aes.Encrypt(ConnectSettings.user.Id))).Unwrap().ConfigureAwait(false);

                var dat = await Utility.JsonParser(responseAnswer.result);
                var data_par = dat.ToObject<ResultResponse>();

                if (data_par.status)
                {
                    return true;
                }
                else
                {
                    await AddLog.InsertAsync(data_par.error, "Remove_socialclub_key");
                    return false;
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"Error:{ex.Message}", "Remove_socialclub_key");
                return false;
            }
        }

        /// <summary>
        /// Список аккаунтов по поиску
        /// </summary>
        /// <param name="idgame"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public static async Task<List<Account>> GetSearchAccountList(string idgame, string search)
        {
            var resultAccList = new List<Account>();
            try
            {
                // The search is not tied to the user Id; idgame and the search text are encrypted,
                // and the reply is decrypted before parsing.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.SearchAccount(await aes.Encrypt(idgame), await aes.Encrypt(search))).Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    string result_json = await aes.Decrypt(responseAnswer.result);
                    var dat = await Utility.JsonParser(result_json);
                    var data_par = dat.ToObject<AccountFree2>();

                    if (data_par.status)
                    {
                        // The server's tables list replaces the empty default; a false status
                        // leaves the list empty and is only logged.
                        resultAccList = data_par.tables;
                    }
                    else
                    {
                        await AddLog.InsertAsync($"{data_par.error}", "GetSearchAccountList");
                    }
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"{ex.Message}", "GetSearchAccountList");
            }
            return resultAccList;
        }

        public static async Task<string> GetQrSignature(string clientId, int version, long steamId)
        {
            var signature = "";
            try
            {
                // version and steamId are turned into text before encryption; clientId is
                // encrypted as given.
                var responseAnswer = await Task.Factory.StartNew(async () => await Wcf.GetQrSignature(await aes.Encrypt(clientId), await aes.Encrypt(version.ToString()),
                    await aes.Encrypt(steamId.ToString())))
                    .Unwrap().ConfigureAwait(false);

                if (responseAnswer.code == HttpStatusCode.OK)
                {
                    string result_json = await aes.Decrypt(responseAnswer.result);
                    var dat = await Utility.JsonParser(result_json);
                    var data_par = dat.ToObject<SignatureQRResponse>();

                    if (data_par.status)
                    {
                        // An empty string is returned whenever status is false or any step fails.
                        signature = data_par.signature;
                    }
                    else
                    {
                        await AddLog.InsertAsync($"{data_par.error}", "GetQrSignature");
                    }
                }
                else
                {
                    throw new Exception($"Status code={responseAnswer.code}");
                }
            }
            catch (Exception ex)
            {
                await AddLog.InsertAsync($"{ex.Message}", "GetQrSignature");
            }
            return signature;
        }
    }
}
