/*
 * Runs the console's search (s) and add (a) against a NasStub that lives for the whole test, each
 * with an empty ConsoleFolder. The stub is created before the folder and disposed after it. The
 * tests check the search table, what an add writes to both lists, replacement of a NAS by a second
 * address, registration through a service port, and a failed login that saves nothing.
 */
using System.Linq;
using Xunit;

namespace ZENRATEC.Tests
{
    /// <summary>The console's device jobs (s, a) against the stand-in NAS of stubs/.</summary>
    public class DeviceTests
    {
        [Fact]
        public void SearchListsEveryDeviceAndMarksUnsupportedFirmware()
        {
            using (new NasStub())
            using (var console = new ConsoleFolder())
            {
                // each reply path once: ESNAS answers the sender's port, DHCPNAS port 9500, the others port 8097
                var lines = console.Run("s").Trim().Split('\n').Select(l => l.TrimEnd()).ToArray();
                // Take(3) checks the three lines ahead of the table; Skip(4) then passes over one
                // more line before the device rows.
                Assert.Equal(new[] { "~~~~~~~~~~~~~~~~~~~~", "DHCPNAS  TVS-671  127.0.0.41   4.2.0", "4" }, lines.Take(3));
                // Rows are sorted before comparing, so the order of replies does not matter. Only
                // OLDNAS, at firmware 5.0.0, carries "(not support)".
                Assert.Equal(new[]
                {
                    "127.0.0.11        TSNAS         TS-453A             4.3.0",
                    "127.0.0.21        ESNAS         ES1640dc            2.0.0",
                    "127.0.0.31        OLDNAS        TS-231              5.0.0 (not support)",
                    "127.0.0.41        DHCPNAS       TVS-671             4.2.0",
                }, lines.Skip(4).OrderBy(l => l));
            }
        }

        [Fact]
        public void AddOverHttpSavesBothFiles()
        {
            using (new NasStub())
            using (var console = new ConsoleFolder())
            {
                Assert.Equal("Add OK!", console.Run("a", "-ip", "127.0.0.11", "-u", "admin", "-pwd", "admin").Trim());
                // A fresh add writes the same text to both files.
                Assert.Equal(console.ListAll, console.List);
                Assert.Contains("<SerialNumber><![CDATA[Q123TS0001]]></SerialNumber>", console.List);
                Assert.Equal("127.0.0.11  TSNAS  TS-453A", console.Run("i").Trim());
            }
        }

        [Fact]
        public void AddOverHttpsAndAnotherAddressReplacesTheEntry()
        {
            using (new NasStub())
            using (var console = new ConsoleFolder())
            {
                Assert.Equal("Add OK!", console.Run("a", "-ip", "127.0.0.11", "-u", "admin", "-pwd", "admin", "-p", "443", "-https", "true").Trim());
                // The same NAS added at a second address replaces the first entry instead of
                // adding another.
                Assert.Equal("Add OK!", console.Run("a", "-ip", "127.0.0.12", "-u", "admin", "-pwd", "admin", "-p", "443", "-https", "true").Trim());
                Assert.Equal("127.0.0.12  TSNAS  TS-453A", console.Run("i").Trim());
                // Splitting on "<Nas>" gives one piece more than there are elements, so 1 means a
                // single entry.
                Assert.Equal(1, console.List.Split(new[] { "<Nas>" }, 0).Length - 1);
                Assert.Contains("<HttpsEnabled>true</HttpsEnabled>", console.ListAll);
            }
        }

        [Fact]
        public void AddTwoControllerNasByItsServicePort()
        {
            using (new NasStub())
            using (var console = new ConsoleFolder())
            {
                Assert.Equal("Please register with Service Port!", console.Run("a", "-ip", "127.0.0.22", "-u", "admin", "-pwd", "es>admin").Trim());
                Assert.Equal("", console.ListAll);
                // "es>admin" is "ZXM+YWRtaW4=" in base64: its "+" must reach the NAS escaped
                Assert.Equal("Add OK!", console.Run("a", "-ip", "127.0.0.21", "-u", "admin", "-pwd", "es>admin").Trim());
                string list = console.List;
                Assert.Contains("<SerialNumber><![CDATA[Q123ES000B]]></SerialNumber>", list);
                Assert.Contains("<ServicePort>8443</ServicePort>", list);
                Assert.Contains("<Port type=\"1\" isMaster=\"True\">", list);
                // The saved entry answers to the address it was added by.
                Assert.Contains("NAS Name = ESNAS-A", console.Run("i", "-ip", "127.0.0.21"));
            }
        }

        [Fact]
        public void AddWithAWrongPasswordSavesNothing()
        {
            using (new NasStub())
            using (var console = new ConsoleFolder())
            {
                // Concatenating both files to "" checks that neither was written.
                Assert.Equal("Authentication failed", console.Run("a", "-ip", "127.0.0.11", "-u", "admin", "-pwd", "wrong").Trim());
                Assert.Equal("", console.ListAll + console.List);
            }
        }
    }
}
