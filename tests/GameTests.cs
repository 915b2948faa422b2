using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // Games, inventory, process and file watch
    [Collection("server")]
    public class GameTests : ServerTest
    {
        public GameTests(StandIn standIn) : base(standIn) { }

        [Fact]
        public async Task Games()
        {
            await SignIn();
            // The order is checked, not only the contents.
            Assert.Equal(new[] { "730", "730p", "578080", "271590" }, (await CommandWCF.Gamelist2()).Select(g => g.idgame));
            Assert.Equal("1.39.2.4", (await CommandWCF.Gamelist3())[0].version);
            Assert.Contains("\"271590\"", await CommandWCF.Gamelist());
            Assert.Contains("\"271590\"", await CommandWCF.GameList());
            Assert.Equal("1.39.2.4", (await CommandWCF.ExeList("730")).version);
            Assert.Equal("0", (await CommandWCF.ExeList("578080")).version);

            await CommandWCF.SetNewVersion("1.0.3", "271590");
            Assert.Equal("1.0.3", (await CommandWCF.ExeList("271590")).version);
            // The server time is UTC and the client shows it in local time as day, month name,
            // hour and minute. The expected text is built the same way so the test passes in any
            // time zone.
            Assert.Equal(new DateTime(2026, 12, 24, 18, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd MMMM HH:mm"), await CommandWCF.GetFirstFreeGame("271590"));
            Assert.True(await CommandWCF.Launch_game("{\"idgame\":\"730\"}"));
            Assert.True(await CommandWCF.BoxReceived());
            // The launch JSON must reach the server unchanged in the field enule_json.
            Assert.Equal("{\"idgame\":\"730\"}", Server.Kept[0].fields["enule_json"]);
        }

        [Fact]
        public async Task Inventory()
        {
            await SignIn();
            // Before any items are added, the inventory needs a scan. After two are added, it no
            // longer does.
            Assert.True(await CommandWCF.IsNeedRescanInventory("76561198000000011", "15", "21"));
            // add_inventory counts the items sent: two in the JSON array.
            Assert.Equal(2, (await CommandWCF.AddInventoryItems("76561198000000011", "[{\"id\":1},{\"id\":2}]")).add_inventory);
            Assert.False(await CommandWCF.IsNeedRescanInventory("76561198000000011", "15", "21"));
        }

        [Fact]
        public async Task ProcessAndFileWatch()
        {
            await SignIn();
            Assert.Equal(new[] { "steam.exe", "explorer.exe" }, await CommandWCF.GetIgnorProcess(2));
            Assert.Equal(new[] { ".dll", ".pak", ".log" }, await CommandWCF.GetIgnorFiles(5));
            Assert.True(await CommandWCF.SendProcess("game.exe,cheat.exe"));
            Assert.True(await CommandWCF.SendFiles("d3d9.dll"));
            // The process list goes to the server as one comma-separated string.
            Assert.Equal("game.exe,cheat.exe", Server.Kept[0].fields["processList"]);

            // without a session the server refuses: empty list, false
            Server.Sessions.Clear();
            Assert.Empty(await CommandWCF.GetIgnorProcess(2));
            Assert.False(await CommandWCF.SendFiles("d3d9.dll"));
        }
    }
}
