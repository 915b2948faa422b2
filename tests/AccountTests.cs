using GarvaTixStandIn;
using RgAuthWcf;
using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // This machine, accounts, the account session, the time left
    [Collection("server")]
    public class AccountTests : ServerTest
    {
        public AccountTests(StandIn standIn) : base(standIn) { }

        [Fact]
        public async Task RegisterMachine()
        {
            await SignIn();
            Assert.Equal(1, (await CommandWCF.AddMacIp("AA:BB", "CPU-1", "PC-07")).status);
            Assert.Equal(1, (await CommandWCF.AddMacIp2("PC-08")).status);
            Assert.Equal(1, (await CommandWCF.AddMacAuthServer()).status);
            // AddMacIp2 and AddMacAuthServer take no MAC argument, so the test expects the library
            // to supply this machine's MAC itself. The third report also sends it as name_comp.
            Assert.Equal(new[] { "AA:BB", "00:1A:2B:3C:4D:5E", "00:1A:2B:3C:4D:5E" }, Server.Kept.Select(k => k.fields["mac"]));
            Assert.Equal(new[] { "PC-07", "PC-08", "00:1A:2B:3C:4D:5E" }, Server.Kept.Select(k => k.fields["name_comp"]));
            Assert.Equal("True", Server.Kept[2].fields["auth_server"]);
        }

        [Fact]
        public async Task Accounts()
        {
            await SignIn();
            ConnectSettings.gameLaunch.idgame = "730p";
            var free = await CommandWCF.Coll_ac_free2("730p");
            Assert.Equal("730", ConnectSettings.gameLaunch.real_idgame);
            Assert.True(ConnectSettings.gameLaunch.is_prime_block);
            var first = await CommandWCF.DecryptAccaut(free[0]);
            Assert.Equal(("garva_cs_one", "Cs1-pass", "alice", "76561198000000011"), (first.steamlogin, first.steampass, first.owner, first.api_steam_id));
            Assert.Equal("11", await CommandWCF.DecryptString(first.id_encrypt));

            Assert.Equal("garva_pubg", (await CommandWCF.GetOverplus("578080")).steamlogin);
            Assert.Equal("garva_cs_one", (await CommandWCF.Only_my_acc("730")).steamlogin);
            Assert.Equal("garva_cs_two", (await CommandWCF.DecryptAccaut(Assert.Single(await CommandWCF.GetSearchAccountList("730", "two")))).steamlogin);
            var link = await CommandWCF.GetAccounts_link("rockstar");
            Assert.Equal(("Rockstar", true, 1), (link.name_acc, link.is_secondary, link.result));
            Assert.Equal("12", await CommandWCF.DecryptString((await CommandWCF.Coll_ac_free_select("12")).id_steamlogin));
            Assert.False(Exit.exit_now);
        }

        [Fact]
        public async Task NoFreeAccount()
        {
            await SignIn();
            // The data has no account for "271590". Only_my_acc then gives null and leaves
            // exit_now unset, while GetOverplus answering result 0 is expected to set it.
            Assert.Null(await CommandWCF.Only_my_acc("271590"));
            Assert.False(Exit.exit_now);
            Assert.Equal(0, (await CommandWCF.GetOverplus("271590")).result);
            Assert.True(Exit.exit_now);
        }

        [Fact]
        public async Task AccountSession()
        {
            await SignIn();
            var acc = await Take(11);
            Assert.Equal(("garva_cs_one", "Cs1-pass", "1111", 0), (acc.steamlogin, acc.steampass, acc.pin, acc.features.rtb));
            Assert.Equal(Server.Sessions.Values.Single().log, ConnectSettings.user.id_insert_log);
            await CommandWCF.Accaunt_check_rental(acc.id_encrypt);
            Assert.False(Exit.exit_now);

            // A keyless session holding account 12 is enough to make that account taken by
            // another, so the rental check is expected to fail and set exit_now.
            Server.Sessions["other"] = new Session { account = 12 };
            await CommandWCF.Accaunt_check_rental((await CommandWCF.Coll_ac_free_select(12)).id_steamlogin);
            Assert.True(Exit.exit_now);
        }

        [Fact]
        public async Task TimelostIsUnpaidAndSurvivesLostSession()
        {
            await SignIn();
            await Take(11);
            var time = await CommandWCF.Timelost("730", 11, "ok");
            Assert.Equal((true, 1, 0, "alice"), (time.status, time.notime, time.bilingtime, time.login_user));

            // Dropping every session loses the AES key. The test expects Timelost still to answer,
            // with exactly one new session that has taken account 11 again.
            Server.Sessions.Clear();
            time = await CommandWCF.Timelost("730", 11, "ok");
            Assert.Equal("alice", time.login_user);
            Assert.Equal(11, Server.Sessions.Values.Single().account);
        }
    }
}
