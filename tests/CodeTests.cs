using System.Security.Cryptography;
using System.Text;
using RgAuthWcf;
using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // Codes and reports
    [Collection("server")]
    public class CodeTests : ServerTest
    {
        public CodeTests(StandIn standIn) : base(standIn) { }

        [Fact]
        public async Task Codes()
        {
            await SignIn();
            await Take(11);
            Assert.Equal("K7Q2M", await CommandWCF.GetMail(false));
            Assert.Equal("K7Q2M", await CommandWCF.GetPubgCod());
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)Server.Data["qr_key"]));
            Assert.Equal(Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes("client-9:3:76561198000000011"))), await CommandWCF.GetQrSignature("client-9", 3, 76561198000000011));
            Assert.Equal("SC-31-ZX9", await CommandWCF.Get_socialclub_key("garva_rockstar"));
            Assert.True(await CommandWCF.Remove_socialclub_key("garva_rockstar"));
            Assert.Equal("", await CommandWCF.Get_socialclub_key("garva_rockstar"));
            Assert.Contains("true", await CommandWCF.DoubleAuthorization());
        }

        [Fact]
        public async Task ImapErrorIsRetriedThenReported()
        {
            await SignIn();
            await Take(12);
            Assert.Equal("error_imap", await CommandWCF.GetMail(false));
            // Account 12 has no code, so every GetMail answers imap_error. Three calls are
            // expected before "error_imap" is returned.
            Assert.Equal(3, Server.Calls.Count(c => c == "GetMail"));

            // a code that comes clears the count: a later imap error is retried again
            var account = Server.Data["accounts"][1];
            account["code"] = "M4X1";
            Assert.Equal("M4X1", await CommandWCF.GetMail(false));
            account["code"] = "";
            Assert.Equal("error_imap", await CommandWCF.GetMail(false));
            // 3 earlier calls, plus 1 that gets the code, plus 3 for the new error, gives 7.
            Assert.Equal(7, Server.Calls.Count(c => c == "GetMail"));
        }

        [Fact]
        public async Task LostSessionReconnectsForTheCode()
        {
            await SignIn();
            await Take(11);
            Server.Sessions.Clear();
            Assert.Equal("K7Q2M", await CommandWCF.GetMail(false));
            // One exchange comes from SignIn, and the second from reconnecting after the sessions
            // were cleared.
            Assert.Equal(2, Server.Calls.Count(c => c == "Key_exchange"));
        }

        [Fact]
        public async Task Reports()
        {
            await SignIn();
            await Take(11);
            Assert.Equal(1, (await CommandWCF.AddСlaim("не запускается")).status);
            await CommandWCF.SteamGuard("guard");
            await CommandWCF.SteamGuardBAN("ban");
            await CommandWCF.AttentionCheats();
            await CommandWCF.Ban_in("2026-12-10", "cheats");
            await CommandWCF.SendAuthError("auth");
            await CommandWCF.Nolicence("730");
            await CommandWCF.SendNewPass("New-pass");
            // The claim is expected as login, a space, the game id, a newline, then the user's
            // text.
            Assert.Equal($"garva_cs_one 730{Environment.NewLine}не запускается", Server.Kept[0].fields["claim"]);
            Assert.Equal(new[] { "AddClaim", "SteamGuard", "SteamGuardBAN", "AttentionCheats", "Ban_in", "SendAuthError", "Nolicence", "SendNewPass" }, Server.Kept.Select(k => k.path));
            Assert.Equal(("2026-12-10", "cheats"), (Server.Kept[4].fields["dateban"], Server.Kept[4].fields["reason_ban"]));

            // farm 1: Nolicence only logs
            ConnectSettings.commandLine.farm = 1;
            await CommandWCF.Nolicence("730");
            // The count stays at 8: with farm 1, Nolicence sends no report.
            Assert.Equal(8, Server.Kept.Count);
        }
    }
}
