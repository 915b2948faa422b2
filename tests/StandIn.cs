using System.Reflection;
using GarvaTixStandIn;
using RgAuthWcf;
using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // The stand-in of the GarvaTix server, started in-process on a free port of 127.0.0.1
    public class StandIn : IDisposable
    {
        public readonly GarvaTixServer Server = new GarvaTixServer(AppContext.BaseDirectory);
        public readonly string Url;

        public StandIn()
        {
            // Port 0 lets the server pick a free port. The URL it returns serves every test in the
            // collection.
            Url = Server.Start(0);
            Adress.adressList = new[] { Url };
            CommandWCF.cert_strng = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.crt"));
        }

        public void Dispose() => Server.Stop();
    }

    /// <summary>
    /// All classes in this collection share one StandIn, and xunit runs them one after another
    /// because they share static client state.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandIn> { }

    [Collection("server")]
    public abstract class ServerTest
    {
        protected readonly GarvaTixServer Server;
        protected readonly string Url;

        protected ServerTest(StandIn standIn)
        {
            Server = standIn.Server;
            Url = standIn.Url;
            // xunit creates the class anew for each test, so the shared server's records are
            // cleared before each one.
            Server.Sessions.Clear();
            Server.Calls.Clear();
            Server.Kept.Clear();
        }

        /// <summary>
        /// A free port that nothing listens on
        /// </summary>
        protected static string DeadUrl() => $"http://127.0.0.1:{GarvaTixServer.FreePort()}";

        /// <summary>
        /// Signs in as a freshly started program does: nothing closed, nothing ended
        /// </summary>
        protected async Task<AuthRentalWCF> SignIn(string password = "alice-pass", string url = null, bool exit = true)
        {
            Exit.exit_now = false;
            Exit.garvatix_ClossConnect = false;
            // Private static state left by earlier tests is reset by reflection. A renamed field
            // makes GetField return null and this line throw.
            typeof(CommandWCF).GetField("run_close", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(CommandWCF).GetField("imap_error", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            ConnectSettings.adressList = new List<string> { url ?? Url };
            ConnectSettings.adress_nomber = 0;
            ConnectSettings.accaunt = new Account();
            ConnectSettings.commandLine = new CommandLine { idgame = "730" };
            ConnectSettings.gameLaunch = new GameLaunch();
            ConnectSettings.user = new User { LoginUser = "alice", PasswodUser = password, Mac = "00:1A:2B:3C:4D:5E", Sn_proc = "BFEBFBFF000906EA" };
            return await CommandWCF.Key_Exchange(exit);
        }

        /// <summary>
        /// Takes an account for this session, as the caller does before a game
        /// </summary>
        protected static async Task<Account> Take(int id)
        {
            // Select, then check and rent, as the caller does. The result stays in
            // ConnectSettings.accaunt, where reconnect finds it.
            ConnectSettings.accaunt = await CommandWCF.Coll_ac_free_select(id);
            return ConnectSettings.accaunt = await CommandWCF.Accaunt_check_ip_rental(Newtonsoft.Json.JsonConvert.SerializeObject(ConnectSettings.commandLine), "PC-07", ConnectSettings.accaunt);
        }
    }
}
