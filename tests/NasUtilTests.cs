/*
 * Checks the shared library's rules directly, without the console or the window: list-file XML
 * round trips, address and port checks, firmware and model support, product type, error reporting
 * on failed requests and writes, and the serial, name and address text built for display. Each
 * test builds its own Nas objects, most of them through the Controller helper, and calls one
 * NasUtil instance. Failures are read back from its ERROR_ex string rather than caught as
 * exceptions.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;
using ZENRATEC.NASInfo;

namespace ZENRATEC.Tests
{
    /// <summary>The rules of the shared library that the jobs rest on.</summary>
    public class NasUtilTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh NasUtil and an
        /// ERROR_ex set by one test is never seen by another.
        /// </summary>
        readonly NasUtil util = new NasUtil();

        /// <summary>
        /// Builds a controller whose ports are all Online, in the order given. Only a port with the
        /// one fixed address compared below becomes master, and that flag is how the display tests
        /// decide which controller and address come first.
        /// </summary>
        static NasUtil.NasController Controller(string name, string serial, params string[] ips)
        {
            var controller = new NasUtil.NasController { Name = name, SerialNumber = serial };
            // The MAC ends in the port's index, so the first port gets suffix 0 and the third gets
            // 2; past ten ports the tail would grow to two digits.
            for (int i = 0; i < ips.Length; i++)
                controller.PortList.Add(new NasUtil.NasPort { IPv4 = ips[i], IsMaster = ips[i] == "10.0.0.1", Status = NasUtil.NasPortStatus.Online, MAC = "00:08:9B:00:00:0" + i });
            return controller;
        }

        [Fact]
        public void ListFileRoundTripKeepsEveryField()
        {
            // Every scalar field gets a distinct value, and the password holds a space and a
            // symbol, so a field that serialization drops or mangles shows up in the comparison
            // below.
            var nas = new NasUtil.Nas { ModelName = "ES1640dc", InternalModelName = "ES1640dc", Firmware = "2.0.0", Username = "admin", Password = "p@ss word", MasterIP = "10.0.0.1", StorageV2 = true, Port = 8081, ServicePort = 8443, Sid = "abc", HttpsEnabled = true };
            nas.ControllerList.Add(Controller("A", "SA", "10.0.0.1", "10.0.0.2"));
            nas.ControllerList.Add(Controller("B", "SB", "10.0.0.3"));
            // Marks one port of the second controller as the service port, so its type has to
            // survive the round trip separately from the other ports.
            nas.ControllerList[1].PortList[0].Type = NasUtil.NasPortType.ServicePort;
            var list = new NasUtil.NasList();
            list.Add(nas);
            string path = Path.GetTempFileName();
            // The same serializer, with its root element named QDocRoot, both writes and reads, so
            // the element names on both sides match.
            var serializer = new XmlSerializer(typeof(NasUtil.NasList), new XmlRootAttribute("QDocRoot"));
            try
            {
                // A null encoding makes the writer use UTF-8, and the reader below is told to
                // detect the encoding from the file.
                using (var writer = new XmlTextWriter(path, null))
                    serializer.Serialize(writer, list);
                // The plain password must not appear in the written file; the Equal check further
                // down proves that reading restores it.
                Assert.DoesNotContain("p@ss word", File.ReadAllText(path));
                NasUtil.NasList read;
                using (var reader = new StreamReader(path, true))
                    read = (NasUtil.NasList)serializer.Deserialize(reader);
                // Assert.Single fails unless _items holds exactly one Nas, and it returns that
                // Nas.
                var back = Assert.Single(read._items);
                // HostName is never set above, so the expected "A" has to come from the first
                // controller's name.
                Assert.Equal(new object[] { "ES1640dc", "ES1640dc", "2.0.0", "admin", "p@ss word", "10.0.0.1", true, 8081, 8443, "abc", true, "A" },
                    new object[] { back.ModelName, back.InternalModelName, back.Firmware, back.Username, back.Password, back.MasterIP, back.StorageV2, back.Port, back.ServicePort, back.Sid, back.HttpsEnabled, back.HostName });
                Assert.Equal(2, back.ControllerList.Count);
                Assert.Equal("SB", back.ControllerList[1].SerialNumber);
                // The order of ports within a controller must survive the round trip.
                Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, back.ControllerList[0].PortList.ConvertAll(p => p.IPv4));
                var service = back.ControllerList[1].PortList[0];
                // IsMaster is false because the helper sets it only for one address, and the MAC
                // ends in 0 because this is the controller's first port.
                Assert.Equal(new object[] { NasUtil.NasPortType.ServicePort, NasUtil.NasPortStatus.Online, false, "00:08:9B:00:00:00" },
                    new object[] { service.Type, service.Status, service.IsMaster, service.MAC });
            }
            finally
            {
                // The temp file is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        /// <summary>
        /// These cases pin both ends. Addresses with every octet at 1 or 255 pass. A zero first
        /// octet, an octet of 256, a zero-padded octet, and three or five parts all fail.
        /// </summary>
        [Theory]
        [InlineData("1.0.0.0", true)]
        [InlineData("255.255.255.255", true)]
        [InlineData("0.1.1.1", false)]
        [InlineData("256.1.1.1", false)]
        [InlineData("1.2.3.04", false)]
        [InlineData("1.2.3", false)]
        [InlineData("1.2.3.4.5", false)]
        public void IsValidIPAtItsEdges(string ip, bool valid)
        {
            Assert.Equal(valid, util.IsValidIP(ip));
        }

        /// <summary>
        /// Ports 1 and 65535 are the accepted bounds. Zero, 65536, a negative number and a
        /// zero-padded value fail, even though the padded one parses to a valid number.
        /// </summary>
        [Theory]
        [InlineData("1", true)]
        [InlineData("65535", true)]
        [InlineData("0", false)]
        [InlineData("65536", false)]
        [InlineData("08080", false)]
        [InlineData("-1", false)]
        public void IsValidPortAtItsEdges(string port, bool valid)
        {
            Assert.Equal(valid, util.IsValidPort(port));
        }

        /// <summary>
        /// Each model has its own firmware window. The first model accepts 4.0.0 through 4.4.9 and
        /// refuses 3.9.0, and the second refuses 4.5.0. The dual-controller model takes 2.1.0 but
        /// neither 1.0.0 nor 4.3.0. The model sold in two forms accepts 4.3.0 and 2.0.0 but not
        /// 3.0.0, and the unsupported model fails even with firmware that another model accepts.
        /// </summary>
        [Theory]
        [InlineData("TS-453A", "4.0.0", true)]
        [InlineData("TS-453A", "4.4.9", true)]
        [InlineData("TS-453A", "3.9.0", false)]
        [InlineData("TVS-671", "4.5.0", false)]
        [InlineData("ES1640dc", "2.1.0", true)]
        [InlineData("ES1640dc", "1.0.0", false)]
        [InlineData("ES1640dc", "4.3.0", false)]
        [InlineData("TES-1885U", "4.3.0", true)]
        [InlineData("TES-1885U", "2.0.0", true)]
        [InlineData("TES-1885U", "3.0.0", false)]
        [InlineData("HS-251", "4.3.0", false)]
        public void CheckFirmwarePerModelType(string model, string firmware, bool supported)
        {
            Assert.Equal(supported, util.CheckFirmware(model, firmware));
        }

        /// <summary>
        /// Support is decided from the model name alone, and the comparison is case-sensitive: the
        /// lower-case spelling of a supported model is refused.
        /// </summary>
        [Theory]
        [InlineData("TS-453A", true)]
        [InlineData("ES1640dc", true)]
        [InlineData("TDS-16489U", true)]
        [InlineData("TES-1885U", true)]
        [InlineData("HS-251", false)]
        [InlineData("ts-453a", false)]
        public void CheckSupportNASPerModelType(string model, bool supported)
        {
            Assert.Equal(supported, util.CheckSupportNAS(model));
        }

        /// <summary>
        /// Product type follows the model name, except for the model sold in both forms, where the
        /// internal model name decides; when that name is absent, the model counts as ES.
        /// </summary>
        [Fact]
        public void ProductTypeTellsOneControllerFromTwo()
        {
            Assert.Equal(NasUtil.Nas.EnumProductType.TS, new NasUtil.Nas { ModelName = "TVS-671" }.ProductType);
            Assert.Equal(NasUtil.Nas.EnumProductType.ES, new NasUtil.Nas { ModelName = "ES1640dc" }.ProductType);
            Assert.Equal(NasUtil.Nas.EnumProductType.TS, new NasUtil.Nas { ModelName = "TES-1885U", InternalModelName = "TS-EC1880U" }.ProductType);
            Assert.Equal(NasUtil.Nas.EnumProductType.ES, new NasUtil.Nas { ModelName = "TES-1885U", InternalModelName = "ES1885U" }.ProductType);
            Assert.Equal(NasUtil.Nas.EnumProductType.NotSupport, new NasUtil.Nas { ModelName = "HS-251" }.ProductType);
            // as read from a version 3 list file, which has no internal model name
            Assert.Equal(NasUtil.Nas.EnumProductType.ES, new NasUtil.Nas { ModelName = "TES-1885U" }.ProductType);
        }

        /// <summary>
        /// Nothing answers at that loopback address, so both requests below must fail without
        /// throwing.
        /// </summary>
        [Fact]
        public void RequestsToAnUnreachableNasReportTheError()
        {
            var nas = new NasUtil.Nas { MasterIP = "127.0.0.99" };
            util.GetServicePortNumber(ref nas, 1, 0);
            // The service port reads 8443 afterwards, though the object was built without one.
            Assert.Equal(8443, nas.ServicePort);
            Assert.NotEqual("", util.ERROR_ex);
            string port = "", serviceEnable = "";
            // A failed status request returns an empty string instead of throwing.
            Assert.Equal("", util.GetISCSIStatus(ref nas, 1, 0, ref port, ref serviceEnable));
        }

        [Fact]
        public void SaveReportsAListFileItCannotWrite()
        {
            // Putting a directory where the list file goes makes the save fail. The file is
            // deleted first because CreateDirectory throws on a path that is already a file.
            string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "NASInfoList.xml");
            File.Delete(path);
            Directory.CreateDirectory(path);
            try
            {
                // Even an empty list is written, and the failure must land in ERROR_ex rather than
                // escape as an exception.
                util.SaveNasToNasInfoList(new List<NasUtil.Nas>());
                Assert.NotEqual("", util.ERROR_ex);
            }
            finally
            {
                // Removing the directory lets later tests, which share StartupPath, write the list
                // file again.
                Directory.Delete(path);
            }
        }

        [Fact]
        public void GetDisplayInfoForOneController()
        {
            var nas = new NasUtil.Nas();
            // The master address is added second but must be shown first.
            nas.ControllerList.Add(Controller("TSNAS", "S1", "10.0.0.2", "10.0.0.1"));
            nas.ControllerList[0].PortList.Add(new NasUtil.NasPort { IPv4 = "10.0.0.9" }); // offline: not shown
            string serial = "", name = "", ip = "";
            util.GetDisplayInfo(nas, ref serial, ref name, ref ip);
            // Only the two Online ports appear, master first, joined with Environment.NewLine.
            Assert.Equal(new[] { "S1", "TSNAS", "10.0.0.1" + System.Environment.NewLine + "10.0.0.2" }, new[] { serial, name, ip });
        }

        [Fact]
        public void GetDisplayInfoForTwoControllersPutsTheMasterFirst()
        {
            var nas = new NasUtil.Nas();
            // The controller holding the master port is added second.
            nas.ControllerList.Add(Controller("B", "SB", "10.0.0.3"));
            nas.ControllerList.Add(Controller("A", "SA", "10.0.0.1", "10.0.0.2"));
            string serial = "", name = "", ip = "";
            util.GetDisplayInfo(nas, ref serial, ref name, ref ip);
            string nl = System.Environment.NewLine;
            // Serials stay in list order, comma-joined, while names and addresses put the master
            // controller first, with an empty line between the two names.
            Assert.Equal("SB,SA", serial);
            Assert.Equal("A" + nl + nl + "B", name);
            Assert.Equal("10.0.0.1" + nl + "10.0.0.2" + nl + "10.0.0.3", ip);
        }
    }
}
