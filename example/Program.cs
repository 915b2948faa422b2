// Example: what a caller of CommandWCF does, run against the GarvaTix server stand-in.
// Arguments: the server's address, a login and a password.
using Newtonsoft.Json;
using RgAuthWcf;
using WCF;

string adress = args[0];
ConnectSettings.adressList = new List<string> { adress };
Adress.adressList = new[] { adress };
CommandWCF.cert_strng = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.crt"));
ConnectSettings.user = new User { LoginUser = args[1], PasswodUser = args[2], Mac = "00:1A:2B:3C:4D:5E", Sn_proc = "BFEBFBFF000906EA" };
Exit.exit_program = true;

Console.WriteLine($"Testconnect: {await CommandWCF.Testconnect(adress)}");
await CommandWCF.Key_Exchange();
Console.WriteLine($"Key_Exchange: signed in as user {ConnectSettings.user.Id}");

var games = await CommandWCF.Gamelist2();
Console.WriteLine($"Gamelist2: {string.Join(", ", games.Select(g => $"{g.idgame} ({g.version})"))}");
ConnectSettings.gameLaunch = await CommandWCF.ExeList(games[0].idgame);
ConnectSettings.commandLine.idgame = games[0].idgame;
Console.WriteLine($"ExeList: {games[0].idgame} version {ConnectSettings.gameLaunch.version}");
var accounts = await CommandWCF.Coll_ac_free2(games[0].idgame);
Console.WriteLine($"Coll_ac_free2: {accounts.Count} free accounts");

ConnectSettings.accaunt = accounts[0];
ConnectSettings.accaunt = await CommandWCF.Accaunt_check_ip_rental(JsonConvert.SerializeObject(ConnectSettings.commandLine), Environment.MachineName, ConnectSettings.accaunt);
Console.WriteLine($"Accaunt_check_ip_rental: {ConnectSettings.accaunt.steamlogin}, session {ConnectSettings.user.id_insert_log}");
Console.WriteLine($"GetMail: {await CommandWCF.GetMail(false)}");
var time = await CommandWCF.Timelost(games[0].idgame, ConnectSettings.accaunt.id, "OK");
Console.WriteLine($"Timelost: {time.login_user} notime={time.notime} bilingtime={time.bilingtime}");
await CommandWCF.ConectClose();
Console.WriteLine($"ConectClose: {Exit.garvatix_ClossConnect}");
