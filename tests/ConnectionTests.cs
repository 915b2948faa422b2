using RgAuthWcf;
using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // The server, its list, signing in, fail-over, closing
    [Collection("server")]
    public class ConnectionTests : ServerTest
    {
        public ConnectionTests(StandIn standIn) : base(standIn) { }

        [Fact]
        public async Task CheckServer()
        {
            Assert.True(await CommandWCF.Testconnect(Url));
            Assert.Contains("alltime", await CommandWCF.Testconnect_data(Url));
            Assert.False(await CommandWCF.Testconnect(DeadUrl()));

            // a server that takes the connection and never answers: false once the client's timeout runs out
            using var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            Assert.False(await CommandWCF.Testconnect($"http://{silent.LocalEndpoint}"));

            Adress.adressList = new[] { DeadUrl(), Url };
            try { Assert.Equal(1, await CommandWCF.GetBestServer()); }
            finally { Adress.adressList = new[] { Url }; }
        }

        [Fact]
        public async Task DatabaseErrorFailsTheCheck()
        {
            // The server answers, but a database error it reports must still make the check false.
            Server.Data["mysqlError"] = "Too many connections";
            try { Assert.False(await CommandWCF.Testconnect(Url)); }
            finally { Server.Data.Remove("mysqlError"); }
        }

        [Fact]
        public async Task ServerListSkipsMalformedLines()
        {
            var servers = (Newtonsoft.Json.Linq.JArray)Server.Data["servers"];
            // A line with three parts is malformed and must be left out. The list is shared by the
            // whole collection, so finally drops it again.
            servers.Add("gs3.garvatix.local:24278:1");
            try
            {
                Wcf.adress = Url;
                var list = await CommandWCF.GetListServers();
                Assert.Equal(new Dictionary<string, int> { ["gs1.garvatix.local"] = 24276, ["gs2.garvatix.local"] = 24277 }, list);
            }
            finally { servers.Last.Remove(); }
        }

        [Fact]
        public async Task SignInFillsUser()
        {
            var auth = await SignIn();
            Assert.True(auth.status);
            Assert.Equal(1, ConnectSettings.user.Id);
            Assert.Equal(3, ConnectSettings.user.Verint);
            Assert.Equal(1, ConnectSettings.user.Confirmation);
            Assert.Equal("rk-alice-7f3a", ConnectSettings.user.rkey);
            Assert.True(ConnectSettings.user.garvatix_connect);
            Assert.False(Exit.exit_now);
        }

        [Fact]
        public async Task SignInFailures()
        {
            Assert.False((await SignIn("wrong")).status);
            Assert.True(Exit.exit_now);
            Assert.False(ConnectSettings.user.garvatix_connect);

            Assert.False((await SignIn(url: DeadUrl())).status);
            Assert.Single(Server.Calls, "Key_exchange");

            // the recommended server is tried once; with exit false nothing ends
            string recommended = DeadUrl().Replace("http://", "");
            Server.Data["recommendedServer"] = recommended;
            try
            {
                var signIn = SignIn(exit: false);
                // Racing a ten-second delay makes a retry loop fail the test instead of hanging
                // it.
                Assert.Same(signIn, await Task.WhenAny(signIn, Task.Delay(10000)));
                Assert.False((await signIn).status);
                Assert.False(Exit.exit_now);
                // The recommended server is addressed over https, whatever scheme the first
                // address used.
                Assert.Equal($"https://{recommended}", Wcf.adress);
                // The earlier wrong-password call plus this one make 2. The try at the dead
                // recommended address adds none.
                Assert.Equal(2, Server.Calls.Count(c => c == "Key_exchange"));
            }
            finally { Server.Data.Remove("recommendedServer"); }
        }

        [Fact]
        public async Task NextAdressAddDropsAndRefills()
        {
            string dead = DeadUrl();
            ConnectSettings.adressList = new List<string> { dead, Url };
            ConnectSettings.adress_nomber = 0;
            // The dead entry at index 0 is dropped and the next live one becomes the address.
            await CommandWCF.NextAdressAdd();
            Assert.Equal(new[] { Url }, ConnectSettings.adressList);
            Assert.Equal(Url, Wcf.adress);

            // With only one entry left, the next call refills the list from Adress.adressList.
            await CommandWCF.NextAdressAdd();
            Assert.Equal(Adress.adressList, ConnectSettings.adressList);
            Assert.Equal(Url, Wcf.adress);
        }

        [Fact]
        public async Task ReconnectRestoresAccountSession()
        {
            await SignIn();
            await Take(11);
            // Dropping the server's sessions makes reconnect sign in anew, and account 11 must be
            // taken again on the new session.
            Server.Sessions.Clear();
            await CommandWCF.NextAdressReconect();
            Assert.Equal(11, Server.Sessions.Values.Single().account);
        }

        [Fact]
        public async Task CloseOnceAndNoReconnect()
        {
            await SignIn();
            await CommandWCF.ConectClose();
            Assert.True(Exit.garvatix_ClossConnect);
            Assert.Empty(Server.Sessions);

            // A second close and a reconnect after closing must both do nothing: one ClossConnect
            // and no new key exchange.
            await CommandWCF.ConectClose();
            await CommandWCF.NextAdressReconect(false);
            Assert.Single(Server.Calls, "ClossConnect");
            Assert.Single(Server.Calls, "Key_exchange");
        }
    }
}
