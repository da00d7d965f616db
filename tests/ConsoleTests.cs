using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ZENRATEC.Tests
{
    /// <summary>The console's jobs that need no device, run as a user runs them.</summary>
    public class ConsoleTests
    {
        [Fact]
        public void NoArgumentPrintsTheHint()
        {
            // With no argument, only the hint is printed; Trim drops the line ending.
            using (var console = new ConsoleFolder())
                Assert.Equal("Please using \"h\" to get information", console.Run().Trim());
        }

        [Fact]
        public void HelpListsEveryCommand()
        {
            using (var console = new ConsoleFolder())
            {
                // Contains checks only that each line appears, not order or extra text. The
                // spacing differs between lines ("s : " against "h: "), so each must match
                // exactly.
                string help = console.Run("h");
                foreach (var line in new[] { "h: List help usage", "s : Search NAS", "i : List NAS", "a : Add NAS", "r : Remove NAS", "m : Modify NAS", "start: Start service", "stop: Stop service" })
                    Assert.Contains(line, help);
            }
        }

        [Fact]
        public void ListShowsEveryRegisteredNasWithItsName()
        {
            using (var console = new ConsoleFolder(seeded: true))
            {
                // After Trim, exactly two lines in registration order, fields separated by two
                // spaces.
                Assert.Equal(new[] { "127.0.0.11  TSNAS  TS-453A", "127.0.0.21  ESNAS-A  ES1640dc" },
                    console.Run("i").Trim().Split('\n'));
            }
        }

        [Fact]
        public void ListByIpShowsOneNas()
        {
            using (var console = new ConsoleFolder(seeded: true))
            {
                // One field per line; the seeded ESNAS uses port 443 with HTTPS.
                Assert.Equal("IP = 127.0.0.21\nModel Name = ES1640dc\nNAS Name = ESNAS-A\nUser Name = admin\nPort = 443\nHTTPSEnable = True",
                    console.Run("i", "-ip", "127.0.0.21").Trim());
            }
        }

        [Fact]
        public void RemoveDeletesTheNasFromBothFiles()
        {
            using (var console = new ConsoleFolder(seeded: true))
            {
                // The entry must leave both files while the other NAS stays in each.
                Assert.Equal("Remove OK!", console.Run("r", "-ip", "127.0.0.11").Trim());
                Assert.DoesNotContain("127.0.0.11", console.ListAll);
                Assert.DoesNotContain("127.0.0.11", console.List);
                Assert.Contains("127.0.0.21", console.List);
                Assert.Equal("127.0.0.21  ESNAS-A  ES1640dc", console.Run("i").Trim());
            }
        }

        [Fact]
        public void ModifyChangesOnlyTheGivenFieldsAndSaves()
        {
            using (var console = new ConsoleFolder(seeded: true))
            {
                // only TSNAS is authorised: ESNAS stays out of NASInfoList.xml
                var authorised = XDocument.Parse(console.List);
                // Drops the last Nas element (ESNAS) and saves over NASInfoList.xml, so the two
                // files differ before any modify runs.
                authorised.Descendants("Nas").Last().Remove();
                authorised.Save(Path.Combine(console.Dir, "NASInfoList.xml"));
                // A NAS that is only in ListAll can still be modified, and it stays out of List
                // afterwards.
                Assert.Equal("Modify OK!", console.Run("m", "-ip", "127.0.0.21", "-u", "root").Trim());
                // "TRUE" is accepted in capitals, unlike "yes" in the error cases.
                Assert.Equal("Modify OK!", console.Run("m", "-ip", "127.0.0.11", "-p", "9090", "-https", "TRUE").Trim());
                Assert.Equal("IP = 127.0.0.11\nModel Name = TS-453A\nNAS Name = TSNAS\nUser Name = admin\nPort = 9090\nHTTPSEnable = True",
                    console.Run("i", "-ip", "127.0.0.11").Trim());
                // The change to the authorised NAS reaches List.
                Assert.Contains("<Port>9090</Port>", console.List);
                Assert.DoesNotContain("127.0.0.21", console.List);
                // Values are stored in CDATA sections and compared as exact stored text.
                Assert.Contains("<Username><![CDATA[root]]></Username>", console.ListAll);
                Assert.Contains("<Password><![CDATA[OyEjOy8=]]></Password>", console.ListAll);
            }
        }

        [Theory]
        [InlineData("NAS IP not register, can't get information", "i", "-ip", "10.9.9.9")]
        [InlineData("NAS IP not register, can't Modify", "m", "-ip", "10.9.9.9", "-u", "root")]
        [InlineData("10.9.9.9 not register, can not remove!", "r", "-ip", "10.9.9.9")]
        [InlineData("NAS IP exist, can't Add", "a", "-ip", "127.0.0.11", "-u", "admin")]
        [InlineData("IP format error", "a", "-ip", "127.0.0.256")]
        [InlineData("Please set value", "a", "-u", "admin", "-pwd")]
        [InlineData("Please set the IP value", "i", "-ip")]
        [InlineData("Formate not corrected", "m", "-ip", "127.0.0.11", "-u", "-pwd")]
        [InlineData("formatted not corrected", "a", "-p", "80a")]
        [InlineData("Formatted not corrected", "m", "-ip", "127.0.0.11", "-https", "yes")]
        [InlineData("Please select NAS by using -ip", "m", "-u", "root")]
        [InlineData("Input Formatted incorrectly", "x")]
        public void ErrorPathsChangeNothing(string message, params string[] args)
        {
            // StartsWith allows text after the message. Both files are compared with ListAll taken
            // before the run, so the seeded List and ListAll must already be identical.
            using (var console = new ConsoleFolder(seeded: true))
            {
                string before = console.ListAll;
                Assert.StartsWith(message, console.Run(args).Trim());
                Assert.Equal(before, console.ListAll);
                Assert.Equal(before, console.List);
            }
        }
    }
}
