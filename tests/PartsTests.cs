using ClassLibraryUC3;
using MyLog;
using WCF;
using Xunit;

namespace GarvaTix.Tests
{
    // Части, которым сервер не нужен
    public class PartsTests
    {
        [Fact]
        public async Task VersionsCompareByParts()
        {
            Assert.True(await MyVersion.ComparisonVer("1.7.15", "1.7") > 0);
            // A missing part counts as zero.
            Assert.Equal(0, await MyVersion.ComparisonVer("1.7", "1.7.0"));
            // Parts compare as numbers, so 10 is above 2.
            Assert.True(await MyVersion.ComparisonVer("1.2", "1.10") < 0);
            // нечисловая часть считается нулём
            Assert.Equal(0, await MyVersion.ComparisonVer("1.b.3", "1.0.3"));
            // A null version becomes a single zero part.
            Assert.Equal(new List<long> { 0 }, (await MyVersion.ConvertVer(null)).version);
        }

        [Fact]
        public async Task VerCompareAgainstLibraryVersion()
        {
            Assert.Equal(1, await MyVersion.VerCompare("2.0"));
            Assert.Equal(0, await MyVersion.VerCompare("1.0.0.0"));
        }

        [Fact]
        public async Task VersionReplaseCleansPackageVersions()
        {
            Assert.Equal("1.0.4.0.7", await MyVersion.VersionReplase("1.0.4.0-7"));
            // Letters are dropped, dashes become dots and empty parts collapse.
            Assert.Equal("30.0.1.2", await MyVersion.VersionReplase("v.30..0.1-2b"));
        }

        [Fact]
        public async Task LogAppendsLineBesideAssembly()
        {
            string path = AddLog.GetLogPath();
            Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(CommandWCF).Assembly.Location), "logs"), Path.GetDirectoryName(path));
            string mark = Guid.NewGuid().ToString();
            await AddLog.InsertAsync(mark);
            string line = File.ReadAllLines(path).Single(l => l.Contains(mark));
            // Each line carries the process name and the calling method's name before the text.
            Assert.Contains(System.Diagnostics.Process.GetCurrentProcess().ProcessName + "->LogAppendsLineBesideAssembly " + mark, line);
        }
    }
}
