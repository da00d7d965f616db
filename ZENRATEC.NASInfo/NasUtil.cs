/*
 * Finds storage devices on the local IPv4 networks and keeps a saved list of them. UDP requests go
 * out to port 8097, and replies that arrive on port 8097 or 9500 are parsed from type-length-value
 * records into SearchConfig entries; each new entry is handed to the showNasInfo callback. Devices
 * chosen for use are modelled as Nas objects holding NasController and NasPort lists, which are
 * filled by HTTP or HTTPS requests that carry the session id from NasAuthentication; GetNasSysInfo
 * rebuilds the controllers and GetIPType appends ports to them, so GetIPType has to run after it.
 * Nas lists are saved to and loaded from XML files in the startup folder through NasList, whose
 * reader accepts several older layouts. Failures mostly surface through the ERROR_ fields, console
 * output and lines appended to an error text file rather than through exceptions, although several
 * helpers rethrow request timeouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq.Expressions;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.IO;
using System.Net.Security;
using System.Xml;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Windows.Forms;


namespace ZENRATEC.NASInfo
{
    /// <summary>
    /// Instances carry state that lasts across calls: the discovery list and lock used by the
    /// receive methods, the callback for new discoveries and the last error strings. Two NasUtil
    /// objects share none of this state.
    /// </summary>
    public class NasUtil
    {

        #region MemoryDll

        /// <summary>
        /// Byte comparison from the C runtime, used by convertVersion with a count of 8. It returns
        /// 0 only when the first count bytes of both arrays are equal, so both arrays must hold at
        /// least 8 bytes.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);
        #endregion


        public List<Nas> nasList;//既有的nas
        public List<Nas> authNASList;
        /// <summary>
        /// The receive methods call this once for each newly listed device and never check it for
        /// null, so it must be assigned before any broadcast starts; EmptyFunction fits the
        /// signature. RecvTSMessage and RecvVSMessage call it while holding thisLock.
        /// </summary>
        public functionPointer showNasInfo;


        /// <summary>
        /// Custom XML form of a Nas list. XmlSerializer hands control to ReadXml and WriteXml, so
        /// the layout is fixed by that code rather than by attributes. WriteXml always writes the
        /// newest layout, while ReadXml reads the version tag and picks one of three readers.
        /// </summary>
        public class NasList : IXmlSerializable
        {
            /// <summary>
            /// Public so the loaders can copy the deserialized Nas objects out. ReadXml and
            /// ReadXmlV2 clear it before filling it.
            /// </summary>
            public List<Nas> _items = new List<Nas>();

            /// <summary>
            /// WriteXml writes this as the Version element. ReadXml sends "4" and any unlisted
            /// version text to ReadXmlV4, so a new layout needs both a new value here and its own
            /// case.
            /// </summary>
            public const int VERSION = 4;

            public void Add(Nas nas)
            {
                this._items.Add(nas);
            }

            /// <summary>
            /// Returning null is the usual IXmlSerializable convention; the serializer uses no
            /// schema for this type.
            /// </summary>
            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Reads one node past the serializer's root to look for a Version element, and its
            /// text picks the reader. A file with no Version element leaves version unchanged and
            /// is sent to the oldest, positional reader.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                _items.Clear();

                String version = "";

                // Read steps from the root element onto its first child, which is the Version
                // element in files written by WriteXml.
                reader.Read();
                if (reader.Name == "Version")
                {
                    version = reader.ReadString();
                }

                // Files with no version tag read as format 1 (password stored as XOR text only)
                // and "1" reads as format 2 (base64 password). "3" brings nested controllers, and
                // "4" or any other text, including "2", uses the newest reader. A Version 3 file,
                // for example, lacks only InternalModelName and ServicePort, which keep their
                // defaults.
                switch (version)
                {
                    case "" :
                        ReadXmlV2(reader, 1);
                        break;

                    case "1":
                        ReadXmlV2(reader, 2);
                        break;

                    case "3":
                        ReadXmlV3(reader);
                        break;

                    case "4":
                    default:
                        ReadXmlV4(reader);
                        break;
                }
            }

            /// <summary>
            /// Reads each Nas element with forward-only sibling moves, so the child elements must
            /// appear in exactly the order WriteXml writes them. An element out of place is skipped
            /// over, and later reads then land on the wrong nodes or fail to parse. Any failure is
            /// rethrown as ApplicationException, and the reader is closed either way.
            /// </summary>
            public void ReadXmlV4(XmlReader reader)
            {
                try
                {
                    // ReadSubtree confines the Nas loop to the NasList element, so ReadToFollowing
                    // on xmlNas stops at the element's end instead of running to the end of the
                    // file.
                    reader.ReadToFollowing("NasList");
                    var xmlNas = reader.ReadSubtree();

                    while (xmlNas.ReadToFollowing("Nas"))
                    {
                        Nas nas = new Nas();

                        xmlNas.ReadToDescendant("ModelName");
                        nas.ModelName = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("InternalModelName");
                        nas.InternalModelName = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Firmware");
                        nas.Firmware = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Username");
                        nas.Username = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Password");
                        nas.XmlPwd = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("MasterIP");
                        nas.MasterIP = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("StorageV2");
                        // Boolean.Parse accepts "true" or "false" in any letter case, which
                        // matches what WriteValue writes. Any other text, including an empty
                        // element, throws and ends the whole load.
                        nas.StorageV2 = Boolean.Parse(xmlNas.ReadString());

                        xmlNas.ReadToNextSibling("Port");
                        // int.Parse throws on empty or non-numeric text, so a written number such
                        // as 8080 parses, but a blank element aborts the load.
                        nas.Port = int.Parse(xmlNas.ReadString());

                        xmlNas.ReadToNextSibling("ServicePort");
                        nas.ServicePort = int.Parse(xmlNas.ReadString());

                        xmlNas.ReadToNextSibling("Sid");
                        nas.Sid = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("HttpsEnabled");
                        nas.HttpsEnabled = Boolean.Parse(xmlNas.ReadString());

                        // Replaces the empty list made by the Nas constructor; controllers are
                        // appended below in file order.
                        nas.ControllerList = new List<NasController>();
                        xmlNas.ReadToFollowing("ControllerList");
                        // The subtree is taken from reader, not xmlNas. This works because a
                        // subtree reader moves its parent along with it, so both readers stand on
                        // the ControllerList element at this point.
                        var xmlControllerList = reader.ReadSubtree();

                        while (xmlControllerList.ReadToFollowing("Controller"))
                        {
                            NasController controller = new NasController();

                            xmlControllerList.ReadToDescendant("SerialNumber");
                            controller.SerialNumber = xmlControllerList.ReadString();

                            xmlControllerList.ReadToNextSibling("Name");
                            controller.Name = xmlControllerList.ReadString();
                            // The ?? operator keeps the first non-null name, so HostName comes
                            // from the first controller listed. Later controller names go only
                            // into their own NasController.
                            nas.HostName = nas.HostName ?? controller.Name;

                            controller.PortList = new List<NasPort>();

                            xmlControllerList.ReadToFollowing("PortList");
                            var xmlPortList = reader.ReadSubtree();

                            while (xmlPortList.ReadToFollowing("Port"))
                            {
                                NasPort port = new NasPort();
                                
                                // The port type and master flag are attributes holding an integer
                                // and "True" or "False". A missing attribute passes null to the
                                // parser, which throws and ends the load.
                                port.Type = (NasPortType)int.Parse(xmlPortList.GetAttribute("type"));
                                port.IsMaster = Boolean.Parse(xmlPortList.GetAttribute("isMaster"));

                                xmlPortList.ReadToDescendant("IPv4");
                                port.IPv4 = xmlPortList.ReadString();
                                // A master port's address overrides the MasterIP element read
                                // above. If several ports are flagged master, the last one read
                                // wins.
                                if (port.IsMaster)
                                {
                                    nas.MasterIP = port.IPv4;
                                }

                                xmlPortList.ReadToNextSibling("IPv6");
                                port.IPv6 = xmlPortList.ReadString();

                                xmlPortList.ReadToNextSibling("MAC");
                                port.MAC = xmlPortList.ReadString();

                                xmlPortList.ReadToNextSibling("Status");
                                // Status is stored as the enum's integer value, 0 for Offline and
                                // 1 for Online, as WriteXml writes it.
                                port.Status = (NasPortStatus)int.Parse(xmlPortList.ReadString());
                                
                                controller.PortList.Add(port);
                            }

                            nas.ControllerList.Add(controller);
                        }

                        // A Nas is added only after all its controllers and ports have been read.
                        // A failure partway through a record therefore leaves that Nas out, while
                        // the ones before it stay in _items.
                        _items.Add(nas);
                    }
                }
                catch (Exception e)
                {
                    throw new ApplicationException(
                        "Unable to open Settings file. " + e.Message);
                }
                finally
                {
                    // Closes the reader on success and on failure alike, so once this method
                    // returns nothing can read further from the same stream.
                    reader.Close();
                }
            }

            /// <summary>
            /// Same walk as ReadXmlV4, for files that say Version 3. These files lack
            /// InternalModelName and ServicePort, so those fields keep the constructor values null
            /// and 8443, and ProductType cannot use InternalModelName for the two-way prefixes.
            /// </summary>
            public void ReadXmlV3(XmlReader reader)
            {
                try
                {
                    reader.ReadToFollowing("NasList");
                    var xmlNas = reader.ReadSubtree();

                    while (xmlNas.ReadToFollowing("Nas"))
                    {
                        Nas nas = new Nas();

                        xmlNas.ReadToDescendant("ModelName");
                        nas.ModelName = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Firmware");
                        nas.Firmware = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Username");
                        nas.Username = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("Password");
                        nas.XmlPwd = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("MasterIP");
                        nas.MasterIP = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("StorageV2");
                        nas.StorageV2 = Boolean.Parse(xmlNas.ReadString());

                        xmlNas.ReadToNextSibling("Port");
                        nas.Port = int.Parse(xmlNas.ReadString());

                        xmlNas.ReadToNextSibling("Sid");
                        nas.Sid = xmlNas.ReadString();

                        xmlNas.ReadToNextSibling("HttpsEnabled");
                        nas.HttpsEnabled = Boolean.Parse(xmlNas.ReadString());

                        nas.ControllerList = new List<NasController>();
                        xmlNas.ReadToFollowing("ControllerList");
                        var xmlControllerList = reader.ReadSubtree();

                        while (xmlControllerList.ReadToFollowing("Controller"))
                        {
                            NasController controller = new NasController();

                            xmlControllerList.ReadToDescendant("SerialNumber");
                            controller.SerialNumber = xmlControllerList.ReadString();

                            xmlControllerList.ReadToNextSibling("Name");
                            controller.Name = xmlControllerList.ReadString();
                            nas.HostName = nas.HostName ?? controller.Name;

                            controller.PortList = new List<NasPort>();

                            xmlControllerList.ReadToFollowing("PortList");
                            var xmlPortList = reader.ReadSubtree();

                            while (xmlPortList.ReadToFollowing("Port"))
                            {
                                NasPort port = new NasPort();

                                port.Type = (NasPortType)int.Parse(xmlPortList.GetAttribute("type"));
                                port.IsMaster = Boolean.Parse(xmlPortList.GetAttribute("isMaster"));

                                xmlPortList.ReadToDescendant("IPv4");
                                port.IPv4 = xmlPortList.ReadString();
                                if (port.IsMaster)
                                {
                                    nas.MasterIP = port.IPv4;
                                }

                                xmlPortList.ReadToNextSibling("IPv6");
                                port.IPv6 = xmlPortList.ReadString();

                                xmlPortList.ReadToNextSibling("MAC");
                                port.MAC = xmlPortList.ReadString();

                                xmlPortList.ReadToNextSibling("Status");
                                port.Status = (NasPortStatus)int.Parse(xmlPortList.ReadString());

                                controller.PortList.Add(port);
                            }

                            nas.ControllerList.Add(controller);
                        }

                        _items.Add(nas);
                    }
                }
                catch (Exception e)
                {
                    throw new ApplicationException(
                        "Unable to open Settings file. " + e.Message);
                }
                finally
                {
                    reader.Close();
                }
            }

            /// <summary>
            /// Reads the oldest flat layouts, where each NASConfig record lists its values as
            /// consecutive elements in a fixed order; the reading goes purely by position with Read
            /// and ReadString. A version of 2 means the password is base64 over XOR text (XmlPwd);
            /// any other version means XOR text only (EncodePwd). Each Nas gets exactly one
            /// controller, whose ports are built from the IP list and then given their status and
            /// MAC by index.
            /// </summary>
            public void ReadXmlV2(XmlReader reader, int version)
            {
                // Cleared again here because ReadXmlV2 is public and can be called without going
                // through ReadXml.
                _items.Clear();

                bool hasPassword = false;

                try
                {
                    // Only version 2 files need this search for the first NASConfig. Version 1
                    // reading starts wherever ReadXml left the reader after its Version probe.
                    if (version == 2)
                    {
                        hasPassword = true;
                        reader.ReadToFollowing("NASConfig");
                    }

                    // The first record is read from the current position without a search. Later
                    // records are found by the ReadToFollowing in the while condition, and the
                    // loop ends when no further NASConfig exists.
                    do
                    {
                        var nas = new Nas();
                        var controller = new NasController();
                        nas.ControllerList = new List<NasController>();
                        nas.ControllerList.Add(controller);

                        // Each field takes one Read to reach its start tag and one ReadString,
                        // which reads the text and leaves the reader on the end tag. A missing or
                        // extra element therefore shifts every later field by one.
                        reader.Read(); // hostname
                        nas.HostName = reader.ReadString();

                        reader.Read(); // username
                        nas.Username = reader.ReadString();

                        reader.Read(); // password

                        // Version 2 stores base64 text, which XmlPwd decodes to bytes and then
                        // XORs. Version 1 stores the XOR text itself, which EncodePwd XORs back to
                        // the plain password.
                        if (hasPassword)
                        {
                            nas.XmlPwd = reader.ReadString();
                        }
                        else
                        {
                            nas.EncodePwd = reader.ReadString();
                        }

                        reader.Read(); // masterAddr
                        nas.MasterIP = reader.ReadString();

                        reader.Read(); // storageV2
                        nas.StorageV2 = bool.Parse(reader.ReadString());

                        // After storageV2, the next element is either one extendIP container of
                        // string children or the first of several flat elements whose names
                        // contain extendIP. The branch below handles each form.
                        reader.Read();
                        controller.PortList = new List<NasPort>();

                        if (reader.LocalName == "extendIP")
                        {
                            var ipList = reader.ReadSubtree();

                            // IPv4 property
                            while (ipList.ReadToFollowing("string"))
                            {
                                var port = new NasPort();
                                port.IPv4 = ipList.ReadString();
                                port.IsMaster = port.IPv4 == nas.MasterIP;
                                
                                controller.PortList.Add(port);
                            };
     
                            // Moves past the consumed container, so the reader stands on the
                            // status element that follows.
                            reader.Read();
                        }
                        else
                        {
                            // In the flat form the reader already stands on the first address
                            // element, so the body reads first and then advances. The loop
                            // continues while the next element's name still contains extendIP.
                            do
                            {
                                var port = new NasPort();
                                // IPv4 property
                                port.IPv4 = reader.ReadString();
                                port.IsMaster = port.IPv4 == nas.MasterIP;

                                controller.PortList.Add(port);

                                reader.Read();

                            } while (reader.LocalName.Contains("extendIP"));
                        }

                        // Statuses are matched to the ports created above by position: the first
                        // status goes to the first port. More status entries than ports makes the
                        // index run past PortList, which throws and ends the load.
                        if (reader.LocalName == "statusIP")
                        {
                            var statusList = reader.ReadSubtree();
                            int index = 0;

                            // Status property
                            while (statusList.ReadToFollowing("string"))
                            {
                                var port = controller.PortList[index];
                                port.Status = (NasPortStatus)int.Parse(statusList.ReadString());

                                index++;
                            }
                            reader.Read();
                        }
                        else
                        {
                            int index = 0;
                            do
                            {
                                var port = controller.PortList[index++];
                                port.Status = (NasPortStatus)int.Parse(reader.ReadString());

                                reader.Read();
                            } while (reader.LocalName.Contains("statusIP"));
                        }


                        // MAC addresses follow the same positional rule as statuses, in either the
                        // container or the flat form. After the last one, the reader stands on the
                        // port element that is read next.
                        if (reader.LocalName == "MAC")
                        {
                            var macList = reader.ReadSubtree();
                            int index = 0;

                            // MAC property
                            while (macList.ReadToFollowing("string"))
                            {
                                var port = controller.PortList[index];
                                port.MAC = macList.ReadString();

                                index++;
                            }
                            reader.Read();
                        }
                        else
                        {
                            int index = 0;
                            do
                            {
                                var port = controller.PortList[index++];
                                port.MAC = reader.ReadString();

                                reader.Read();
                            } while (reader.LocalName.Contains("MAC"));
                        }

                        // port
                        nas.Port = int.Parse(reader.ReadString());

                        reader.Read(); // sid
                        nas.Sid = reader.ReadString();

                        reader.Read(); // bSecureLogin
                        nas.HttpsEnabled = bool.Parse(reader.ReadString());
                        
                        // Old layouts carry a single serial number, which is stored on the single
                        // controller so that serial-based removal finds these entries too.
                        reader.Read(); // serialNumber
                        controller.SerialNumber = reader.ReadString();

                        reader.Read(); // modelName
                        nas.ModelName = reader.ReadString();

                        reader.Read(); // firmware
                        nas.Firmware = reader.ReadString();
                        
                        _items.Add(nas);

                    } while (reader.ReadToFollowing("NASConfig"));
                }
                catch (Exception e)
                {
                    // Same wrapping as in the newer readers; records added before the failure stay
                    // in _items.
                    throw new ApplicationException("Unable to open Settings file. "+ e.Message);
                }
                finally
                {
                    reader.Close();
                }
            }

            /// <summary>
            /// Writes the Version element and then the NasList tree, in the order ReadXmlV4
            /// expects. The writer is cast to XmlTextWriter to turn on indentation, so this only
            /// works with an XmlTextWriter such as the one SaveNasToNasInfoList passes. With any
            /// other writer the cast gives null and the first property set throws.
            /// </summary>
            public void WriteXml(System.Xml.XmlWriter writer)
            {
                XmlTextWriter xw = writer as XmlTextWriter; 
                xw.Formatting = System.Xml.Formatting.Indented; 
                
                xw.WriteStartElement("Version");
                xw.WriteValue(VERSION);
                xw.WriteEndElement();

                xw.WriteStartElement("NasList");

                foreach (var nas in this._items)
                {
                    xw.WriteStartElement("Nas");

                    xw.WriteStartElement("ModelName");
                    // WriteCData writes an empty CDATA block for a null string, so null text
                    // properties come back as empty strings after a save and reload.
                    xw.WriteCData(nas.ModelName);
                    xw.WriteEndElement();

                    xw.WriteStartElement("InternalModelName");
                    xw.WriteCData(nas.InternalModelName);
                    xw.WriteEndElement();

                    xw.WriteStartElement("Firmware");
                    xw.WriteCData(nas.Firmware);
                    xw.WriteEndElement();

                    xw.WriteStartElement("Username");
                    xw.WriteCData(nas.Username);
                    xw.WriteEndElement();

                    xw.WriteStartElement("Password");
                    // XmlPwd XORs the plain password and base64-encodes the result. A null
                    // Password makes the XOR loop throw, so every saved Nas needs a password set.
                    xw.WriteCData(nas.XmlPwd);
                    xw.WriteEndElement();

                    xw.WriteStartElement("MasterIP");
                    xw.WriteCData(nas.MasterIP);
                    xw.WriteEndElement();

                    xw.WriteStartElement("StorageV2");
                    // WriteValue writes booleans as lowercase true or false and integers in
                    // invariant form, which Boolean.Parse and int.Parse read back.
                    xw.WriteValue(nas.StorageV2);
                    xw.WriteEndElement();

                    xw.WriteStartElement("Port");
                    xw.WriteValue(nas.Port);
                    xw.WriteEndElement();

                    xw.WriteStartElement("ServicePort");
                    xw.WriteValue(nas.ServicePort);
                    xw.WriteEndElement();

                    xw.WriteStartElement("Sid");
                    xw.WriteCData(nas.Sid);
                    xw.WriteEndElement();

                    xw.WriteStartElement("HttpsEnabled");
                    xw.WriteValue(nas.HttpsEnabled);
                    xw.WriteEndElement();

                    xw.WriteStartElement("ControllerList");
                    foreach (var controller in nas.ControllerList)
                    {
                        xw.WriteStartElement("Controller");

                        xw.WriteStartElement("SerialNumber");
                        xw.WriteCData(controller.SerialNumber);
                        xw.WriteEndElement();

                        xw.WriteStartElement("Name");
                        xw.WriteCData(controller.Name);
                        xw.WriteEndElement();

                        xw.WriteStartElement("PortList");
                        foreach (var port in controller.PortList)
                        {
                            xw.WriteStartElement("Port");
                            // Type is written as its integer, and isMaster as Convert.ToString of
                            // a bool ("True" or "False"). The readers parse both back from these
                            // attributes before reading the child elements.
                            xw.WriteAttributeString("type", Convert.ToString((int)port.Type));
                            xw.WriteAttributeString("isMaster", Convert.ToString(port.IsMaster));

                            xw.WriteStartElement("IPv4");
                            xw.WriteCData(port.IPv4);
                            xw.WriteEndElement();

                            xw.WriteStartElement("IPv6");
                            xw.WriteCData(port.IPv6);
                            xw.WriteEndElement();

                            xw.WriteStartElement("MAC");
                            xw.WriteCData(port.MAC);
                            xw.WriteEndElement();

                            xw.WriteStartElement("Status");
                            xw.WriteValue((int)port.Status);
                            xw.WriteEndElement();

                            // Closes Port. The next two end calls close PortList and then
                            // Controller, and the pair after the controller loop closes
                            // ControllerList and Nas, so the nesting matches what the readers
                            // walk.
                            xw.WriteEndElement();
                        }
                        xw.WriteEndElement();
                        xw.WriteEndElement();
                    }

                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                
                // Closes NasList. The serializer closes the root element itself, and Flush pushes
                // the buffered text to the file.
                xw.WriteEndElement();
               
                xw.Flush();
            }
        }

        /// <summary>
        /// One network interface of a controller. Type decides where PortListByUsability places it
        /// and whether NasAuthentication switches to the service port.
        /// </summary>
        public class NasPort
        {
            public NasPortType Type { get; set; }
            public NasPortStatus Status { get; set; }
            public string IPv4 { get; set; }
            public string IPv6 { get; set; }
            public string MAC { get; set; }
            public bool IsMaster { get; set; }

            /// <summary>
            /// Defaults to an offline managed port with no addresses. Ports read from older files,
            /// and the fallback port in PortListByUsability, keep these values unless they are set.
            /// </summary>
            public NasPort()
            {
                this.Type = NasPortType.ManagedPort;
                this.Status = NasPortStatus.Offline;
                this.IPv4 = null;
                this.IPv6 = null;
                this.MAC = null;
                this.IsMaster = false;
            }
        }

        /// <summary>
        /// One controller of a device. GetNasSysInfo gives a device one controller, or two when the
        /// reply has a second controller column.
        /// </summary>
        public class NasController
        {
            public String Name { get; set; }
            public String SerialNumber { get; set; }
            public List<NasPort> PortList { get; set; }

            public NasController()
            {
                this.Name = null;
                this.SerialNumber = null;
                // PortList starts empty rather than null, so loops over the ports need no null
                // check.
                this.PortList = new List<NasPort>();
           }
        }

        /// <summary>
        /// A device entry: login data, addresses, and the controllers with their ports. Password is
        /// held as plain text; XmlPwd, EncodePwd and LoginPwd are encoded views of it for file
        /// storage and for login.
        /// </summary>
        public class Nas
        {
            public string ModelName { get; set; }
            public string InternalModelName { get; set; }
            public string Firmware { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }

            //
            // xmlPwd and other non public functions
            //

            public string MasterIP { get; set; }
            public Boolean StorageV2 { get; set; }
            /// <summary>
            /// GetNasSysInfo sets this when the sysinfo reply has no storage_v2 element; in that
            /// case StorageV2 keeps its previous value.
            /// </summary>
            public Boolean IsStorageV2Null { get; set; }
            /// <summary>
            /// Port is the normal web port and ServicePort is the service port. The request
            /// builders use ServicePort, and force HTTPS, whenever IsUsingServicePort is true.
            /// </summary>
            public int Port { get; set; }
            public int ServicePort { get; set; }
            public string Sid { get; set; }
            public bool HttpsEnabled { get; set; }

            //
            // Extendded properties
            //

            public string HostName { get; set; }
            /// <summary>
            /// Set by GetNasSysInfo and NasAuthentication according to the port in use, then read
            /// by every later request builder.
            /// </summary>
            public Boolean IsUsingServicePort { get; set; }

            public List<NasController> ControllerList { get; set; }
            /// <summary>
            /// Interface names, appended by GetTagService in reply order. An entry's index is the
            /// bit number that VerifyServicePort tests in the service mask.
            /// </summary>
            public List<string> Interface { get; set; }


            /// <summary>
            /// Classifies the device by the capital-letter prefix of ModelName. The two prefixes in
            /// the middle case depend on InternalModelName, so they classify as ES until an
            /// internal model name containing "TS" is known. ModelName must match GetModelType's
            /// pattern: with no match the prefix is null and ToUpper throws.
            /// </summary>
            public EnumProductType ProductType
            {
                get
                {
                    var modelType = GetModelType(ModelName);
                    
                    switch (modelType.ToUpper())
                    {
                        case "ES":
                            return EnumProductType.ES;
                        case "TS":
                        case "TVS":
                        case "SS":
                        case "IS":
                        case "TBS":
                            return EnumProductType.TS;
                        case "TDS":
                        case "TES":
                            if (InternalModelName != null && InternalModelName.Contains("TS"))
                            {
                                return EnumProductType.TS;
                            }
                            else
                            {
                                return EnumProductType.ES;
                            }
                        default:
                            return EnumProductType.NotSupport;
                    }
                }
            }
            /// <summary>
            /// Returns the run of capital letters at the start of the name, provided a non-capital
            /// follows and at least one more character comes after it. "AB-12" gives "AB"; "AB1"
            /// and "AB" give null because .+ needs a character after the separator; "ab-1" gives
            /// null because the run must start at the first character. A null name makes Matches
            /// throw.
            /// </summary>
            protected string GetModelType(string modelName)
            {
                Regex r = new Regex("^([A-Z]+)[^A-Z].+$");
                MatchCollection mc = r.Matches(modelName);
                if (mc.Count > 0)
                    return mc[0].Groups[1].Value;
                else
                    return null;
            }

            /// <summary>
            /// Flattens the ports of all controllers into login order: master managed ports first,
            /// then the other managed ports, then service ports; data ports are left out. If no
            /// controller has any port, one default managed port at MasterIP is returned, so a
            /// freshly added device can still be tried. A device whose ports are all data ports
            /// yields an empty list.
            /// </summary>
            public List<NasPort> PortListByUsability
            {
                get
                {
                    var tmpPortList = new List<NasPort>();
                    var portList = new List<NasPort>();

                    foreach (var controller in ControllerList)
                    {
                        tmpPortList.AddRange(controller.PortList);
                    }

                    if (tmpPortList.Count > 0)
                    {
                        // the master port must be the first one.
                        portList.AddRange(tmpPortList.FindAll(nasPort => nasPort.IsMaster && nasPort.Type == NasPortType.ManagedPort));
                        portList.AddRange(tmpPortList.FindAll(nasPort => !nasPort.IsMaster && nasPort.Type == NasPortType.ManagedPort));
                        portList.AddRange(tmpPortList.FindAll(nasPort => nasPort.Type == NasPortType.ServicePort));
                    }
                    else
                    {
                        // fallback
                        NasPort port = new NasPort();
                        // The fallback port is a managed, non-master port, so NasAuthentication
                        // tries it on the normal web port.
                        port.IPv4 = this.MasterIP;
                        portList.Add(port);
                    }

                    return portList;
                }
            }

            /// <summary>
            /// Write-only setter for version 1 files, whose password text is only XORed. XOR is its
            /// own inverse, so Decode restores the plain password.
            /// </summary>
            public string EncodePwd
            {
                set { Password = Decode(value); }
            }

            /// <summary>
            /// The getter XORs the password, takes its ASCII bytes and base64-encodes them; the
            /// setter applies the same steps in reverse. For example, a password whose XOR text is
            /// "ab" is stored as "YWI=".
            /// </summary>
            public string XmlPwd
            {
                get { return Convert.ToBase64String(Encoding.ASCII.GetBytes(Encode(Password))); }
                set { Password = Decode( Encoding.ASCII.GetString(Convert.FromBase64String(value) )); }
            }

            /// <summary>
            /// Base64 of the plain password's ASCII bytes, with no XOR, as sent to the login
            /// request. NasAuthentication URL-encodes it because base64 can contain +, / and =.
            /// </summary>
            public string LoginPwd
            {
                get { return Convert.ToBase64String(Encoding.ASCII.GetBytes(Password)); }
            }

            public Nas()
            {
                this.ModelName = null;
                this.InternalModelName = null;
                this.Firmware = null;
                this.Username = null;
                this.Password = null;
                this.MasterIP = null;
                this.StorageV2 = false;
                this.IsStorageV2Null = false;
                // These ports are used until a saved file or GetServicePortNumber supplies others.
                this.Port = 8080;
                this.ServicePort = 8443;
                this.Sid = null;
                this.HttpsEnabled = false;
                this.HostName = null;
                this.IsUsingServicePort = false;
                this.ControllerList = new List<NasController>();
                this.Interface = new List<string>();
            }
            
            /// <summary>
            /// Encode and Decode both call the same XOR, so either one undoes the other.
            /// </summary>
            protected string Encode(string plainText)
            {   
                return XOR(plainText);
            }

            protected string Decode(string encryptedText)
            {
                return XOR(encryptedText);
            }

            /// <summary>
            /// XORs each character with the key character at the same position modulo the key
            /// length, so the key repeats over longer text. Because x ^ k ^ k == x, running it
            /// twice gives back the input: 0x41 XOR 0x20 is 0x61, and 0x61 XOR 0x20 is 0x41 again.
            /// A null text throws at Length.
            /// </summary>
            protected string XOR(string text)
            {
                string key = "ZENRATEC Systems, Inc.";
                StringBuilder stringBuilder = new StringBuilder();

                for (int i = 0; i < text.Length; i++)
                {
                    Char c_plainText = text[i];
                    uint i_plainText = c_plainText;

                    int index = i % key.Length;
                    Char c_key = key[index];
                    uint i_key = c_key;

                    uint i_xor = i_plainText ^ i_key;
                    Char c_xor = (Char)i_xor;

                    stringBuilder.Append(c_xor);
                }

                return stringBuilder.ToString();
            }

            public enum EnumProductType
            {
                NotSupport,
                TS,
                ES,
            }

        }

        /// <summary>
        /// Serializes the duplicate check and insert on the discovery list in RecvTSMessage, and
        /// the re-check and insert in RecvVSMessage, because several BroadcastAllAdapter threads
        /// can add to _SconfigList at once. RecvESMessage does not take this lock.
        /// </summary>
        private object thisLock = new object();
        
        /// <summary>
        /// The most recent failure texts. Methods assign them when something fails and none clears
        /// them on success, so a caller that tests them afterwards should reset them first.
        /// </summary>
        public string ERROR_auth = "";
        public string ERROR_ex = "";
        public string ERROR_firmware = "";

        /// <summary>
        /// Carries the socket, the target and the request bytes to BroadcastMessage, which a thread
        /// receives as one object. buff starts at the 16-byte request size, and Broadcast replaces
        /// it with the caller's buffer.
        /// </summary>
        private class SocketInfo
        {
            public IPEndPoint iep1;
            public Socket sock;
            public byte[] buff;

            public SocketInfo()
            {
                buff = new byte[16];
            }
        }

        /// <summary>
        /// Discovery results shared by all BroadcastAllAdapter threads. Entries are unique by
        /// sender IP because each receiver skips addresses already present.
        /// </summary>
        public List<SearchConfig> _SconfigList = new List<SearchConfig>();

        /// <summary>
        /// One discovery reply. It holds the sender IP, the name and model from the reply records,
        /// and the raw 8-byte firmware field with its text form from convertVersion; replies
        /// handled by RecvTSMessage also fill MAC and the storage byte.
        /// </summary>
        public class SearchConfig
        {
            public string IP;
            public string modelName;
            public byte[] firmware;
            public string sfirmware;
            public string name;
            public string MAC;
            public byte storageVersion;

            public SearchConfig()
            {
                firmware = new byte[8];
            }
        }
        /// <summary>
        /// These numeric values are written to and read from the saved XML, so changing them would
        /// change how existing files load.
        /// </summary>
        public enum NasPortType
        {
            ManagedPort = 0,
            ServicePort = 1,
            DataPort = 2
        }
        public enum NasPortStatus
        {
            Offline = 0,
            Online = 1
        }

        /// <summary>
        /// Signature of showNasInfo, which is invoked with each newly accepted discovery.
        /// </summary>
        public delegate void functionPointer(SearchConfig sconfig);

        /// <summary>
        /// Any failure while querying the current Windows identity or its role is treated as not
        /// administrator.
        /// </summary>
        public bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin;
            try
            {
                //get the currently logged in user
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
            }
            catch (Exception ex)
            {
                isAdmin = false;
            }
            return isAdmin;
        }
        
        /// <summary>
        /// A no-op with the functionPointer signature, usable as showNasInfo when discoveries need
        /// no notification.
        /// </summary>
        public void EmptyFunction(SearchConfig sconfig)
        {
        }

        /// <summary>
        /// Thread body started by Broadcast. It waits 300 ms and sends the request once more, so
        /// together with the direct send in Broadcast the request goes out twice. Send errors, such
        /// as the socket being closed already, are ignored.
        /// </summary>
        private void BroadcastMessage(Object o)
        {
            
            SocketInfo si = o as SocketInfo;
            //需要先發廣播

            System.Threading.Thread.Sleep(300);

            try
            {
                si.sock.SendTo(si.buff, si.iep1);  
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Turns the 8-byte firmware field of a reply into text. Exact matches against the table
        /// below are tried first, in the order written; anything else is decoded from nibbles and
        /// bytes. The field always has 8 bytes because SearchConfig allocates it that size.
        /// </summary>
        private string convertVersion(byte[] checkversion)
        {
            string checkversionStr = "";
            // Fixed 8-byte patterns, each compared whole with memcmp. The text for a match is
            // returned as written, not derived from the bytes.
            byte[] version3_9_0 = { 0x39, 0xfe, 0x30, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.9.0
            byte[] version3_8_0 = { 0x38, 0xfe, 0x30, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.8.0
            byte[] version3_8_1 = { 0x38, 0xfe, 0x31, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.8.1
            byte[] version3_8_2 = { 0x38, 0xfe, 0x32, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.8.2
            byte[] version3_5_1 = { 0x35, 0xfe, 0x31, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.5.1
            byte[] version3_6_1 = { 0x36, 0xfe, 0x31, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=3.6.1
            byte[] version4_0_0 = { 0x40, 0xfe, 0x30, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=4.0.0
            byte[] version4_5_3 = { 0x45, 0x05, 0x33, 0x00, 0x00, 0x00, 0x00, 0x00 }; //firmware=4.5.3
            if (memcmp(checkversion, version3_9_0, 8) == 0)
            {
                checkversionStr = "3.9.0";
            }
            else if (memcmp(checkversion, version3_8_0, 8) == 0)
            {
                checkversionStr = "3.8.0";
            }
            else if (memcmp(checkversion, version4_5_3, 8) == 0)
            {
                checkversionStr = "4.533";
            }
            else if (memcmp(checkversion, version3_8_1, 8) == 0)
            {
                checkversionStr = "3.8.1";
            }
            else if (memcmp(checkversion, version3_8_2, 8) == 0)
            {
                checkversionStr = "3.8.2";
            }
            else if (memcmp(checkversion, version3_5_1, 8) == 0)
            {
                checkversionStr = "3.5.1";
            }
            else if (memcmp(checkversion, version3_6_1, 8) == 0)
            {
                checkversionStr = "3.6.1";
            }
            else if (memcmp(checkversion, version4_0_0, 8) == 0)
            {
                checkversionStr = "4.0.0";
            }
            else
            {
                // Fallback: the high and low nibbles of the first byte give the first two parts,
                // and byte 1 decides the rest. With 0xfe there, {0x42, 0xfe, 0x33} gives "4.2.3".
                // Otherwise byte 1 is printed in decimal and joined without dots, so {0x45, 0x06,
                // 0x31} gives "4.5" + "6" + "1" = "4.561".
                if (checkversion[1] != 0xfe)
                {
                    checkversionStr = Convert.ToString(checkversion[0] >> 4) + "." + Convert.ToString(checkversion[0] & 0x0f) + Convert.ToString(checkversion[1]) + Convert.ToString(checkversion[2] & 0x0f);
                }
                else
                {
                    checkversionStr = Convert.ToString(checkversion[0] >> 4) + "." + Convert.ToString(checkversion[0] & 0x0f) + "." + Convert.ToString(checkversion[2] & 0x0f);
                }
            }
            return checkversionStr;
        }

        /// <summary>
        /// Builds a 16-byte request addressed to one device. The first six bytes are the target
        /// MAC; the rest are fixed header bytes that differ from SetPackage's at offsets 8 and 10.
        /// buff needs at least 16 bytes and MAC at least 6, or BlockCopy or the indexing throws.
        /// The result is always 0.
        /// </summary>
        public int setDetailPackage(ref byte[] buff, ref byte[] MAC)
        {

            Buffer.BlockCopy(MAC, 0, buff, 0, 6);

            buff[6] = 0x43;
            buff[7] = 0x6C;
            buff[8] = 0x02;
            buff[9] = 0x00;
            buff[10] = 0x05;
            buff[11] = 0;
            buff[12] = 0;
            buff[13] = 0;

            buff[14] = 0x25;
            buff[15] = 0x04;

            return 0;
        }
        /// <summary>
        /// Fills the 16-byte discovery request that BroadcastAllAdapter sends. The first six bytes
        /// are zero, where setDetailPackage puts a MAC. buff must have at least 16 bytes, and the
        /// return value is always 0.
        /// </summary>
        public int SetPackage(ref byte[] buff)
        {

            buff[0] = 0;

            buff[1] = 0;

            buff[2] = 0;

            buff[3] = 0;

            buff[4] = 0;

            buff[5] = 0;

            buff[6] = 0x43;

            buff[7] = 0x6c;

            buff[8] = 0x00;  //id==0

            buff[9] = 0x00;

            buff[10] = 0x01;

            buff[11] = 0;

            buff[12] = 0;

            buff[13] = 0;


            buff[14] = 0x25;

            buff[15] = 0x04;


            return 0;
        }

        /// <summary>
        /// Receives one datagram from sock and, unless it is dropped, parses its records into a new
        /// SearchConfig, adds it to SconfigList and calls showNasInfo. A reply is dropped,
        /// returning false, when its MAC is zero, when it is 100 bytes or shorter, or when its
        /// sender IP is already listed; this duplicate check runs without thisLock. Socket and
        /// parse errors are swallowed and the method returns true, as it does after a successful
        /// add.
        /// </summary>
        private bool RecvESMessage(ref Socket sock, ref IPEndPoint iep1, ref List<SearchConfig> SconfigList)
        {

            int i = 0;
            byte[] Data = new byte[1024 * 2];

            int Count = 0;

            byte[] compare = new byte[6];

            byte[] compare1 = new byte[6] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

            // tmpIP starts as iep1, and ReceiveFrom overwrites it with the sender's address.
            EndPoint tmpIP = iep1;

            SearchConfig Sconfig = new SearchConfig();

            try
            {
                Count = sock.ReceiveFrom(Data, ref tmpIP);

                Buffer.BlockCopy(Data, 0, compare, 0, 6);//Mac Address

                // Replies are ignored when their first six bytes, where the MAC sits, are all
                // zero, or when the datagram is 100 bytes or shorter.
                if (compare.SequenceEqual(compare1) == true)
                {
                    return false;
                }
                else if (Count <= 100)
                {
                    return false;
                }

                // The sender endpoint prints as address:port, so the part before the first colon
                // is the IPv4 address; for example "a.b.c.d:8097" gives "a.b.c.d".
                string[] ss = tmpIP.ToString().Split(new Char[] { ':' });

                Sconfig.IP = ss[0];

                for (i = 0; i < SconfigList.Count; i++)
                {
                    
                    if (SconfigList[i].IP == Sconfig.IP)
                    {
                        return false;
                    }
                }

                int index = 0;
                int length = 0;
                int vDataType = 0;
                int numpos = 0;
                // Records start at offset 16, each as a type byte, a length byte and then length
                // value bytes. For example, Data[16]=0x01 and Data[17]=5 put the name in bytes 18
                // to 22, and the next type byte is at 23.
                vDataType = Data[16];
                numpos = 16;

                // index counts recognized records, so the loop stops once three of name, model and
                // firmware have been read. Unrecognized types are stepped over without counting,
                // and a repeated type counts again.
                while (index < 3)
                {
                    if (vDataType == 0x01) // Name
                    {

                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        Sconfig.name = Encoding.ASCII.GetString(Data, numpos, length);


                        numpos += length;
                        index++;
                        vDataType = Data[numpos];
                    }
                    else if (vDataType == 0x29) // Model Name
                    {
                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        // The model name drops the last two value bytes, while numpos still moves
                        // past the full length. A length of 10 yields an 8-character name.
                        Sconfig.modelName = Encoding.ASCII.GetString(Data, numpos, length-2);


                        numpos += length;
                        
                        index++;
                        vDataType = Data[numpos];
                    }
                    else if (vDataType == 0x02) // Firmware
                    {
                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        // Always copies 8 bytes into the firmware field, whatever the stated
                        // length, and then moves on by that length.
                        Buffer.BlockCopy(Data, numpos, Sconfig.firmware, 0, 8);
                        numpos += length;
                        index++;
                        vDataType = Data[numpos];
                    }
                    else
                    {                       

                        // Skips a record of unknown type by moving past its type byte, its length
                        // byte and its value.
                        numpos++; 
                        length = Data[numpos]; 
                        numpos++;
                        numpos += length;
                        vDataType = Data[numpos];
                    }
                }

                // Sendresponse does nothing and returns true, so no reply goes back to the device.
                Sendresponse(ref Data, ref iep1, ref sock);
                            
                Sconfig.sfirmware = convertVersion(Sconfig.firmware);
                SconfigList.Add(Sconfig);
                showNasInfo(Sconfig);
            }
            catch (SocketException e)
            {
               
                int iok = e.ErrorCode;
            }
            catch (Exception e)
            {
                
            }

            return true;

        }
        /// <summary>
        /// Receiver for replies that arrive on port 8097. It uses RecvESMessage's record format,
        /// but it also records the MAC, reads the model record under a different type byte with one
        /// trailing byte dropped, reads an optional storage record, and keeps only models whose
        /// prefix CheckSupportNAS accepts. The duplicate check, the parse and the add all run under
        /// thisLock, and every path returns false.
        /// </summary>
        private bool RecvTSMessage(ref Socket sock, ref IPEndPoint iep1, ref List<SearchConfig> SconfigList, ref Socket responseSock, ref IPEndPoint responseiep1)
        {
            int i = 0;
            byte[] Data = new byte[1024 * 2];

            int Count = 0;

            byte[] compare = new byte[6];

            EndPoint tmpIP = iep1;

            SearchConfig Sconfig = new SearchConfig();
            try
            {
                Count = sock.ReceiveFrom(Data, ref tmpIP);

                // Here compare1 receives the six MAC bytes and compare is the all-zero array, so
                // the test is the same zero-MAC rejection as in RecvESMessage.
                Byte[] compare1 = new Byte[6] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                Buffer.BlockCopy(Data, 0, compare1, 0, 6);//Mac Address

                if (compare1.SequenceEqual(compare) == true)
                {
                    return false;
                }

                // BitConverter prints bytes as "AA-BB-..."; replacing the dashes gives
                // colon-separated MAC text.
                Sconfig.MAC = BitConverter.ToString(compare1).Replace("-", ":");

                if (Count <= 100)
                {
                    return false;
                }
                string[] ss = tmpIP.ToString().Split(new Char[] { ':' });

                Sconfig.IP = ss[0];

                // Holding the lock from the duplicate check through to the add keeps two threads
                // from adding the same IP, since both read the shared list.
                lock (thisLock)
                {
                    for (i = 0; i < SconfigList.Count; i++)
                    {

                        if (SconfigList[i].IP == Sconfig.IP)
                        {
                            return false;
                        }
                    }

                    int index = 0; 
                    int length = 0;
                    int vDataType = 0;
                    int numpos = 0;
                    // Stays 1 when the reply has no flexible-volume record with the expected
                    // identifier.
                    Byte storagesupport = 0x1;

                    vDataType = Data[16];
                    
                    numpos = 16;

                    while (index < 4)
                    {
                        if (vDataType == 0x01) // Name
                        {

                            numpos++;
                            length = Data[numpos];
                            numpos++;
                            Sconfig.name = Encoding.ASCII.GetString(Data, numpos, length);
                            numpos += length;
                            index++;
                            vDataType = Data[numpos];
                        }
                        else if (vDataType == 0x49) // Model Name
                        {
                            numpos++;
                            length = Data[numpos];
                            numpos++;
                            Sconfig.modelName = Encoding.ASCII.GetString(Data, numpos, length-1);
                            numpos += length;
                            index++;
                            vDataType = Data[numpos];
                        }
                        else if (vDataType == 0x02) // Firmware
                        {
                            numpos++;
                            length = Data[numpos];
                            numpos++;
                            Buffer.BlockCopy(Data, numpos, Sconfig.firmware, 0, 8);
                            numpos += length;
                            index++;
                            vDataType = Data[numpos];
                        }
                        else if (vDataType == 0xca) // flexible volume
                        {
                            numpos++;
                            length = Data[numpos];
                            numpos++;
                            int t5 = 0;
                            byte[] b5 = new byte[4];
                            Buffer.BlockCopy(Data, numpos, b5, 0, 4);
                            t5 = BitConverter.ToInt32(b5, 0);
                            if (t5 == 564)
                            {
                                storagesupport = Data[numpos + 0x04 + 0x01];
                                index++;
                            }
                            numpos += length;
                            vDataType = Data[numpos];
                        }
                        else
                        {
                         

                            numpos++;
                            length = Data[numpos];
                            numpos++;
                            numpos += length;
                            // Only skipped records are checked against the received Count. A reply
                            // that lacks some of the four records therefore ends the walk when it
                            // runs past the data, instead of waiting for index to reach 4.
                            if (numpos >= Count)
                                break;
                            vDataType = Data[numpos];
                        }
                    }
                    Sconfig.sfirmware = convertVersion(Sconfig.firmware);
                    Sconfig.storageVersion = storagesupport;

                    // A reply with no model record, or with a model prefix that CheckSupportNAS
                    // rejects, is not listed. Returning inside the lock block releases thisLock.
                    if (Sconfig.modelName == null)
                    {
                        return false;
                    }
                    else if (!this.CheckSupportNAS(Sconfig.modelName))
                    {
                        return false;
                    }

                    SconfigList.Add(Sconfig);
                    // showNasInfo runs while thisLock is held, so the callback must not wait on
                    // anything that needs this lock.
                    showNasInfo(Sconfig);
                }
            }
            catch (SocketException e)
            {

                int iok = e.ErrorCode;
            }
            catch (Exception e)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Receiver for replies that arrive on port 9500. It reads the same three records as
        /// RecvESMessage, with the model record typed and trimmed as in RecvTSMessage, and skipped
        /// records stop at Count. The IP check runs twice: first without the lock to skip needless
        /// work, then under thisLock right before the add. No model filter is applied, and every
        /// path returns false.
        /// </summary>
        private bool RecvVSMessage(ref Socket sock, ref IPEndPoint iep1, ref List<SearchConfig> SconfigList, ref Socket responseSock, ref IPEndPoint responseiep1)
        {
            int i = 0;
            bool repeat = true;
            
            byte[] Data = new byte[1024 * 2];

            int Count = 0;

            byte[] compare = new byte[6];

            EndPoint tmpIP = iep1;

            SearchConfig Sconfig = new SearchConfig();

            try
            {
                Count = sock.ReceiveFrom(Data, ref tmpIP);

                
                Byte[] compare1 = new Byte[6] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                Buffer.BlockCopy(Data, 0, compare1, 0, 6);//Mac Address

                if (compare1.SequenceEqual(compare) == true)
                {
                    return false;
                }
                else if (Count <= 100)
                {
                    return false;
                }

                string[] ss = tmpIP.ToString().Split(new Char[] { ':' });

                Sconfig.IP = ss[0];

                // repeat turns false when the sender's IP is already in the list.
                repeat = true;
                for (i = 0; i < SconfigList.Count; i++)
                {
                    
                    if (SconfigList[i].IP == Sconfig.IP)
                    {
                        repeat = false;
                        break;
                    }
                }

                if (repeat == false)
                {
                    return false;
                }
                int index = 0;
                int length = 0;
                int vDataType = 0;
                int numpos = 0;
                vDataType = Data[16];
                numpos = 16;
                while (index < 3)
                {
                    if (vDataType == 0x01) // Name
                    {

                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        Sconfig.name = Encoding.ASCII.GetString(Data, numpos, length);
                        numpos += length;
                        index++;
                        vDataType = Data[numpos];
                    }
                    else if (vDataType == 0x49) // Model Name
                    {
                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        Sconfig.modelName = Encoding.ASCII.GetString(Data, numpos, length-1);
                        numpos += length;
                        index++;
                        vDataType = Data[numpos];
                    }
                    else if (vDataType == 0x02) // Firmware
                     {
                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        Buffer.BlockCopy(Data, numpos, Sconfig.firmware, 0, 8);
                        numpos += length;
                        index++;
                        vDataType = Data[numpos];
                    }
                    else
                    {                       

                        numpos++;
                        length = Data[numpos];
                        numpos++;
                        numpos += length;
                        if (numpos >= Count)
                            break;
                        vDataType = Data[numpos];
                    }
                }

                Sconfig.sfirmware = convertVersion(Sconfig.firmware);
                Console.WriteLine("~~~~~~~~~~~~~~~~~~~~");
                // Prints each parsed reply to the console for tracing.
                Console.WriteLine("{0}  {1}  {2}   {3}", Sconfig.name, Sconfig.modelName, Sconfig.IP, Sconfig.sfirmware);
                Sendresponse(ref Data, ref responseiep1, ref responseSock);

                lock (thisLock)
                {
                    // another adapter's thread may have added it since the check above
                    if (!SconfigList.Exists(added => added.IP == Sconfig.IP))
                    {
                        SconfigList.Add(Sconfig);
                        showNasInfo(Sconfig);
                    }
                }
            }
            catch (SocketException e)
            {

                int iok = e.ErrorCode;
            }
            catch (Exception e)
            {
            
            }
            return false;
        }


        /// <summary>
        /// Returns true without using its arguments, and no caller checks the result.
        /// </summary>
        private bool Sendresponse(ref byte[] Data, ref IPEndPoint iep1, ref Socket sock)
        {
            bool ret = true;
            return ret;
        }



        /// <summary>
        /// Linear search by MasterIP using ordinal string equality. It returns the first matching
        /// index, or -1 when none matches.
        /// </summary>
        public int CheckNASConfigList(List<Nas> configList, String ip)
        {
            int index = -1;
            for (int i = 0; i < configList.Count; i++)
            {
                if (ip == configList[i].MasterIP)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// broadcast method for TVS-x70
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="resultlist"></param>
        /// <returns></returns>
        public int Broadcast(byte[] buff, ref List<SearchConfig> resultlist)
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Sends to the address in the NAS_DISCOVERY_ADDRESS environment variable when it is
            // set, and otherwise to the limited broadcast address, on port 8097. The variable must
            // hold a parsable IP, or Parse throws before any socket is bound.
            IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("NAS_DISCOVERY_ADDRESS") ?? IPAddress.Broadcast.ToString()), 8097);//發送決定不用回應的廣播
            // Broadcast must be enabled before SendTo can reach a broadcast address. ReuseAddress
            // lets the listening sockets below share their ports with other sockets on the
            // machine.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);


            // sockR2 and sockR3 listen on all interfaces, on ports 8097 and 9500. sock itself
            // receives on whatever port its first send bound it to.
            IPEndPoint iep2 = new IPEndPoint(IPAddress.Any, 8097);//接收TS-x69or以下回應的獨佔IP
            Socket sockR2 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sockR2.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sockR2.Bind(iep2);

            IPEndPoint iep3 = new IPEndPoint(IPAddress.Any, 9500);//接收TS-x70 and TVS-x70回應的共用IP
            Socket sockR3 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sockR3.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sockR3.Bind(iep3);

            //需要先發廣播 ，再去聽回應，接聽需要Thread 用多工進行

            SocketInfo si = new SocketInfo();
            si.iep1 = iep1;
            si.sock = sock;
            si.buff = buff;

            // The second send runs on its own thread, so this method can go straight into its
            // receive loop.
            ParameterizedThreadStart BroadcastAndCheckBackPara = new ParameterizedThreadStart(BroadcastMessage);
            Thread BroadcastAndCheckBack = new Thread(BroadcastAndCheckBackPara);
            BroadcastAndCheckBack.Start(si);//傳送參數(Object)


            // Results collect in this local list, not in _SconfigList, and reach the caller
            // through resultlist.
            List<SearchConfig> SconfigList = new List<SearchConfig>();
            DateTime nTime;//起始時間
            nTime = DateTime.Now;
            int second = 0;
            int secondEnd = 0;
            // The end time is kept as a second-of-minute value 10 s ahead. A start at second 55
            // gives 65 - 60 = 5, and the loop breaks the first time the clock reads second 5.
            second = nTime.Second;
            secondEnd = second + 10;
            if (secondEnd >= 60)
                secondEnd = secondEnd - 60;

            sock.SendTo(buff, iep1);

            while (true)
            {
                // threadIndex.runIndex lets another thread cancel the search. The sockets are
                // closed and whatever was found so far is returned.
                if (threadIndex.runIndex == false)
                {
                    sock.Close();
                    sockR3.Close();
                    sockR2.Close();
                    resultlist = SconfigList;
                    return 0;
                }

                nTime = DateTime.Now;
                SearchConfig Sconfig = new SearchConfig();

                //結束廣播時間
                if (nTime.Second == secondEnd)
                    break;

                // Each Poll waits 2 microseconds. At most one socket is serviced per pass, checked
                // in the order sock, sockR2, sockR3, and each Recv call reads one datagram.
                if (sock.Poll(2, SelectMode.SelectRead))
                {

                    //接收2的
                    RecvESMessage(ref sock, ref iep1, ref SconfigList);
                    
                }
                else if (sockR2.Poll(2, SelectMode.SelectRead))
                {
                    //接收4的
                    RecvTSMessage(ref sockR2, ref iep2, ref SconfigList, ref sock, ref iep1);
                }
                else if (sockR3.Poll(2, SelectMode.SelectRead))
                {
                    //接收6的
                    RecvVSMessage(ref sockR3, ref iep3, ref SconfigList, ref sock, ref iep1);
                }

            }
            // The normal end after the 10-second window, with the same cleanup and result as a
            // cancel.
            sock.Close();
            sockR3.Close();
            sockR2.Close();
            resultlist = SconfigList;
            return 0;

        }
        /// <summary>
        /// Probes each IPv4 unicast address of every adapter by binding ports 8097 and 9500 on it,
        /// then closes both sockets at once. Addresses where both binds succeed go to acceptIPList,
        /// and the others go to denyIPList. Loopback, link-local and addresses that fail IsValidIP
        /// go into neither list, and both lists are appended to rather than cleared.
        /// </summary>
        public void CheckNetworkInterface(List<string> acceptIPList, List<string> denyIPList)
        {
            bool iok = true;
            NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface netInterface in nifs)
            {
                IPInterfaceProperties adapterProperties = netInterface.GetIPProperties();
                foreach (UnicastIPAddressInformation uipi in adapterProperties.UnicastAddresses)
                {
                    // AddressFamily InterNetwork means IPv4, so IPv6 addresses are skipped.
                    if (uipi.Address.AddressFamily.ToString() != "InterNetwork")
                        continue;
                    iok = true;

                    iok = IsValidIP(uipi.Address.ToString());
                    if ((iok == true) && (uipi.Address.ToString() != "127.0.0.1") && (uipi.Address.ToString().IndexOf("169.254") == -1))
                    {
                        Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                        //發送廣播
                        IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(uipi.Address.ToString()), 8097);//決定正確IP    


                        Socket sockR3 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        IPEndPoint iep2 = new IPEndPoint(IPAddress.Parse(uipi.Address.ToString()), 9500);//接收TS-x70 and TVS-x70回應的共用IP


                        try
                        {
                            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            sockR3.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            sock.Bind(iep1);
                            sockR3.Bind(iep2);
                            acceptIPList.Add(uipi.Address.ToString());
                        }
                        catch
                        {
                            // Any failure while setting options or binding puts the address in
                            // denyIPList. An address reaches acceptIPList only after both binds
                            // have succeeded.
                            denyIPList.Add(uipi.Address.ToString());
                        }
                        sock.Close();
                        sockR3.Close();
                    }

                }
            }


        }
        public bool IsValidIP(string strIP)
        {
            return Regex.IsMatch(strIP, @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$");
        }
        /// <summary>
        /// A decimal port from 1 to 65535 with no leading zero: "1" and "65535" pass, while "0",
        /// "08080" and "65536" fail. The alternatives split the range into 1-9999, 10000-59999,
        /// 60000-64999, 65000-65499, 65500-65529 and 65530-65535.
        /// </summary>
        public bool IsValidPort(string strPort)
        {
            return Regex.IsMatch(strPort, @"^([1-9][0-9]{0,3}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])$");
        }

        /// <summary>
        /// Thread body for one local adapter. It binds a send socket to the adapter's address on
        /// 8097 and a listener on 9500, sends the discovery request three times, and then feeds
        /// replies into _SconfigList until threadIndex.runIndex turns false. There is no time
        /// limit, so the thread runs until that flag is cleared. Replies on 8097 go through
        /// RecvTSMessage and those on 9500 through RecvVSMessage.
        /// </summary>
        public void BroadcastAllAdapter(Object o)
        {
            // o must be a string holding the adapter's IPv4 address, such as an entry from
            // acceptIPList. Anything else leaves ipAddress null, and Parse throws.
            String ipAddress = o as String;
            byte[] buff = new byte[16];
            SetPackage(ref buff);

            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint brdep = new IPEndPoint(IPAddress.Parse(ipAddress), 8097);//接收TS-x69or以下回應的獨佔IP
            IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("NAS_DISCOVERY_ADDRESS") ?? IPAddress.Broadcast.ToString()), 8097);//接收TS-x69or以下回應的獨佔IP
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Binding to the adapter's address ties both the sends and the 8097 replies read below
            // to that adapter.
            sock.Bind(brdep);

            IPEndPoint iep3 = new IPEndPoint(IPAddress.Parse(ipAddress), 9500);//接收TS-x70 and TVS-x70回應的共用IP
            Socket sockR3 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sockR3.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sockR3.Bind(iep3);


            //需要先發廣播 ，再去聽回應，接聽需要Thread 用多工進行

            sock.SendTo(buff, iep1);
            // The request is sent three times back to back; the receivers filter duplicate replies
            // by IP.
            sock.SendTo(buff, iep1);
            sock.SendTo(buff, iep1);

            while (true)
            {
                if (threadIndex.runIndex == false)
                {
                    sock.Close();
                    sockR3.Close();
                    return;
                }

                if (sock.Poll(2, SelectMode.SelectRead))
                {
                    RecvTSMessage(ref sock, ref brdep, ref _SconfigList, ref sock, ref brdep);
                }
                else if (sockR3.Poll(2, SelectMode.SelectRead))
                {
                    RecvVSMessage(ref sockR3, ref iep3, ref _SconfigList, ref sock, ref brdep);
                }
            }


        }

        /// <summary>
        /// Reads the device's network settings and appends one NasPort per IPInfo entry to
        /// nas.ControllerList. Ports go to index interfaceSlotid for ES products and to index 0
        /// otherwise, so the controllers must already exist; GetNasSysInfo builds them. Returns
        /// "static" if any online port uses a static address, and otherwise the IPType of the port
        /// whose address is MasterIP, or DHCP's initial value if none matched; a failed request
        /// also returns "".
        /// </summary>
        public string GetIPType(ref Nas nas, int timeout, int ssl)
        {
            HttpWebRequest req = null;
            XmlReader xmldoc = null;

            // Raises the process-wide connection limit. ServicePointManager settings apply to
            // every later request in the process, not only to this one.
            ServicePointManager.DefaultConnectionLimit = 500;
            string strPort = Convert.ToString(nas.Port);
            // Service-port mode overrides the caller's ssl flag and port for this request.
            if(nas.IsUsingServicePort == true)
            {
                ssl = 1;
                strPort = Convert.ToString(nas.ServicePort);
            }
            string rawUrl = nas.MasterIP + ":" + strPort + "/cgi-bin/sys/sysRequest.cgi?subfunc=net_setting&sid=" + nas.Sid;
            if (ssl == 0)
            {
                req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
            }
            // timeout is in seconds, so 5 becomes a 5000 ms request timeout.
            req.Timeout = timeout * 1000;
            // A null proxy sends the request straight to the device, bypassing any system proxy.
            req.Proxy = null;

            try
            {
                xmldoc = XmlReader.Create(req.GetResponse().GetResponseStream());
            }
            catch (Exception e)
            {
                Console.WriteLine(" error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("NetworkType"+e.Message);
                return "";
            }

            bool staticIP = false;
            string DHCP = "";
            // portid stays 0 for products that are not ES, so all their ports go to the first
            // controller.
            int portid = 0;

            try
            {

                while (xmldoc.ReadToFollowing("IPInfo"))
                {

                    NasPort nasport = new NasPort();

                    
                    xmldoc.ReadToFollowing("interfaceName");
                    string interfaceName = xmldoc.ReadString();


                    // For ES products, each interface costs one extra request to GetTagService,
                    // which also appends to nas.Interface on every call. VerifyServicePort uses
                    // the first matching name, so repeated names keep their first index.
                    if (nas.ProductType == Nas.EnumProductType.ES)
                    {
                        string tagService = GetTagService(nas, timeout, ssl);

                        xmldoc.ReadToFollowing("interfaceSlotid");
                        portid = int.Parse(xmldoc.ReadString());

                        // A null tag from GetTagService becomes 0 in Convert.ToInt64, so no port
                        // is classed as a service port when that request failed.
                        if (VerifyServicePort(nas, tagService, interfaceName) == true)
                        {
                            nasport.Type = NasPortType.ServicePort;
                        }
                        else
                        {
                            bool isManagePort = false;
                            // Only an exact "ES" prefix reads isManagePort. For the other ES-class
                            // prefixes, every non-service port becomes a data port.
                            string modelType = GetModelType(nas.ModelName);
                            if(modelType.Equals("ES"))
                            {
                                xmldoc.ReadToFollowing("isManagePort");
                                isManagePort = xmldoc.ReadString().Equals("1");
                            }

                            nasport.Type = (isManagePort == true) ? NasPortType.ManagedPort : NasPortType.DataPort;
                        }
                    }

                    xmldoc.ReadToFollowing("IPType");
                    string IPType = xmldoc.ReadString();

                    xmldoc.ReadToFollowing("IP1");
                    string IPv4_1 = xmldoc.ReadString();
                    xmldoc.ReadToFollowing("IP2");
                    string IPv4_2 = xmldoc.ReadString();
                    xmldoc.ReadToFollowing("IP3");
                    string IPv4_3 = xmldoc.ReadString();
                    xmldoc.ReadToFollowing("IP4");
                    string IPv4_4 = xmldoc.ReadString();
                    nasport.IPv4 = IPv4_1 + "." + IPv4_2 + "." + IPv4_3 + "." + IPv4_4;

                    if (nasport.IPv4 == nas.MasterIP)
                    {
                        nasport.IsMaster = true;
                        DHCP = IPType;
                    }

                    xmldoc.ReadToFollowing("status");      //this field 1 for connect,0 for unconnect
                    nasport.Status = (NasPortStatus)((xmldoc.ReadString().Equals("1")) ? 1: 0);
                    // staticIP becomes true at the first online port with a static address and
                    // then stays true; offline ports never set it.
                    if (staticIP == false)
                    {
                        if(nasport.Status == NasPortStatus.Online)
                        {
                            if(IPType.Equals("static"))
                            {
                                staticIP = true;
                            }
                        }
                    }

                    xmldoc.ReadToFollowing("macAddress");  
                    nasport.MAC = xmldoc.ReadString();

                    // An interfaceSlotid at or beyond the controller count throws here, and the
                    // catch below ends the loop with the ports added so far.
                    nas.ControllerList[portid].PortList.Add(nasport);
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("NetworkType error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
            }
            xmldoc.Close();
            // Calling GetResponse again on the same request returns the response already received,
            // so this line closes it rather than sending a new request.
            req.GetResponse().Close();

            if(staticIP == true)
            {
                return "static";
            }
            else
            {
                return DHCP;
            }
        }

        /// <summary>
        /// Loads the sysinfo reply and copies the storage flag, model names, firmware and
        /// controllers into nas; the port and protocol come from CheckIfUseServicePort. When the
        /// reply says authentication failed, or for ES products when the request itself fails, it
        /// logs in again through NasAuthentication, stores the new Sid and calls itself. Returns
        /// "OK", Global.nasForceSSL when the reply came over the other scheme, Global.authError
        /// when the login fails, or an exception message.
        /// </summary>
        public string GetNasSysInfo(ref Nas nas, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            string rawUrl;
            HttpWebRequest req = null;
            XDocument xmldoc = null;

            string myProtocol;
            string serverPort = Convert.ToString(nas.Port);

            // Decided from the ports currently in ControllerList, which this method clears further
            // down, so the choice reflects the state before the refresh.
            bool useServicePort = CheckIfUseServicePort(nas);

            if (useServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
                nas.IsUsingServicePort = true;
            }
            else
            {
                nas.IsUsingServicePort = false;
            }

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/management/manaRequest.cgi?subfunc=sysinfo&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/management/manaRequest.cgi?subfunc=sysinfo&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }

                req.Timeout = timeout * 1000;
                req.Proxy = null;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());

                //https type check
                myProtocol = (ssl == 0) ? "HTTP" : "HTTPS";
                // req.Address is the address after any redirects, so a device that redirects an
                // http request to https makes the schemes differ. For example, ssl 0 expects HTTP
                // but finds HTTPS, and the call stops with nasForceSSL.
                if (req.Address.Scheme.ToUpper() != myProtocol)
                {
                    ERROR_auth = Global.nasForceSSL;
                    return Global.nasForceSSL;
                }
                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                // Products that are not ES report the web error. ES products treat the error as a
                // possibly expired session and retry after a fresh login.
                if (nas.ProductType != Nas.EnumProductType.ES)
                {
                    Console.WriteLine("message error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                    ERROR_ex = e.Message;
                    SetErrorMessage("manarequest:"+e.Message);
                    return e.Message;
                }
                else
                {
                    string sid = "";

                    sid = NasAuthentication(nas, timeout, ssl);
                    if (sid == "")
                    {
                        Console.WriteLine(Global.authError);
                        ERROR_auth = Global.authError;
                        SetErrorMessage("manarequest:" + Global.authError);
                        return Global.authError;
                    }

                    nas.Sid = sid;
                    // The retry recomputes the port and service-port choice. It only happens after
                    // a login has returned a session id.
                    return GetNasSysInfo(ref nas, timeout, ssl);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("message error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("manarequest:"+e.Message);
                return e.Message;
            }

            // A reply without authPassed is reported with its own message and leaves nas
            // unchanged.
            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");
            if (xe == null)
            {
                return "XML is null.";
            }

            if (xe.Value != "1")
            {
                String sid = "";

                sid = NasAuthentication(nas, timeout, ssl);

                // Sid is replaced even when the login failed, so after an authError nas.Sid no
                // longer holds the old session.
                nas.Sid = sid;

                if (sid == "")
                {
                    Console.WriteLine(Global.authError);
                    ERROR_auth = Global.authError;
                    SetErrorMessage("manarequest:" + Global.authError);
                    return Global.authError;
                }

                return GetNasSysInfo(ref nas, timeout, ssl);
            }
            else
            {

                // A storage_v2 value of "1" sets StorageV2 and any other value clears it; a
                // missing element only sets IsStorageV2Null.
                xe = xmldoc.XPathSelectElement("/QDocRoot/model/storage_v2");
                if (xe != null)
                {
                    if (xe.Value == "1")
                        nas.StorageV2 = true;
                    else
                        nas.StorageV2 = false;

                    nas.IsStorageV2Null = false;
                }
                else
                {
                    nas.IsStorageV2Null = true;
                }

                //reconfirm model name
                xe = xmldoc.XPathSelectElement("/QDocRoot/model/displayModelName");
                // Each of these three values is replaced only when its element exists; otherwise
                // the stored value stays.
                if (xe != null)
                    nas.ModelName = xe.Value;

                xe = xmldoc.XPathSelectElement("/QDocRoot/model/internalModelName");
                if (xe != null)
                    nas.InternalModelName = xe.Value;

                xe = xmldoc.XPathSelectElement("/QDocRoot/firmware/version");
                if (xe != null)
                    nas.Firmware = xe.Value;

                // Controllers and their ports are rebuilt from this reply. Ports added earlier by
                // GetIPType are discarded, so GetIPType has to run after this method.
                nas.ControllerList.Clear();

                //Check for ES box only.

                if (nas.ProductType == Nas.EnumProductType.ES)
                {
                    // ES replies list system information as rows, each with a description and one
                    // value per controller column. sca fills the first controller, and an scb
                    // value, when present, fills a second one.
                    NasController controller1 = new NasController();
                    NasController controller2 = new NasController();

                    bool multiControllerEnclosure = false;

                    xe = xmldoc.XPathSelectElement("/QDocRoot/func/ownContent/root/sys_info");
                    // This path needs the sys_info element. Without it xe is null, and the
                    // exception leaves the method because this part is outside the try.
                    IEnumerable<XElement> xeSysInfo = xe.Elements("info");

                    foreach (XElement xe_entry in xeSysInfo)
                    {
                        // Rows are matched by their exact description text; rows with other
                        // descriptions are ignored.
                        if (xe_entry.XPathSelectElement("descript").Value == "Server name")
                        {
                            controller1.Name = xe_entry.XPathSelectElement("sca").Value;
                            if (xe_entry.XPathSelectElement("scb")!= null)
                            {
                                multiControllerEnclosure = true;
                                controller2.Name = xe_entry.XPathSelectElement("scb").Value;
                            }
                        }

                        if (xe_entry.XPathSelectElement("descript").Value == "Serial number")
                        {
                            controller1.SerialNumber = xe_entry.XPathSelectElement("sca").Value;
                            if (xe_entry.XPathSelectElement("scb") != null)
                            {
                                controller2.SerialNumber = xe_entry.XPathSelectElement("scb").Value;
                            }
                        }
                    }

                    nas.ControllerList.Add(controller1);
                    if(multiControllerEnclosure)
                    {
                        nas.ControllerList.Add(controller2);
                    }

                    // ES devices also fetch their service port number, using the Sid just
                    // confirmed.
                    GetServicePortNumber(ref nas, timeout, ssl);
                }
                else if (nas.ProductType == Nas.EnumProductType.TS)
                {
                    // TS products get one controller, named from the hostname element, with the
                    // serial from serial_number when present.
                    NasController controller = new NasController();

                    xe = xmldoc.XPathSelectElement("/QDocRoot/hostname");
                    if (xe != null)
                        controller.Name = xe.Value;

                    xe = xmldoc.XPathSelectElement("/QDocRoot/func/ownContent/root/serial_number");
                    if (xe != null)
                        controller.SerialNumber = xe.Value;

                    nas.ControllerList.Add(controller);
                }
            }

            return "OK";
        }

        /// <summary>
        /// Reads the system settings and copies the Serviceport element into nas.ServicePort when
        /// it is present. A failed request is logged and leaves nas unchanged. A failed
        /// authentication is logged, but the reply is still searched.
        /// </summary>
        public void GetServicePortNumber(ref Nas nas, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            HttpWebRequest req = null;
            XDocument xmldoc = null;
            string readUrl;

            string serverPort = Convert.ToString(nas.Port);
            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    readUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/sysRequest.cgi?subfunc=sys_setting&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + readUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    readUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/sysRequest.cgi?subfunc=sys_setting&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + readUrl);
                }
                req.Timeout = timeout * 1000;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("GetServicePortNumber error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("GetServicePortNumber:"+e.Message);
                return;
            }

            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                Console.WriteLine(Global.authError);
                ERROR_auth = Global.authError;
                SetErrorMessage("GetServicePortNumber:" + Global.authError);
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot/func/ownContent/system/Serviceport");
            if(xe != null)
            {
                // int.Parse throws on non-numeric text, and that exception leaves the method.
                nas.ServicePort = int.Parse(xe.Value);
            }
        }

        /// <summary>
        /// Turns the device's iSCSI service on with the given port. port and Sid go into the query
        /// exactly as given, so port should already be a plain number, such as one checked by
        /// IsValidPort. Returns "1" when the reply confirms authentication and "" otherwise.
        /// </summary>
        public string EnableiSCSISService(ref Nas nas, int timeout, int ssl, string port)
        {
            string rawUrl;
            HttpWebRequest req = null;
            XDocument xmldoc = null;

            ServicePointManager.DefaultConnectionLimit = 500;


            string serverPort = Convert.ToString(nas.Port);
            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/iscsi_portal_setting.cgi?func=set&ISNSIP=&bServiceEnable=1&servicePort=" + port + "&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/iscsi_portal_setting.cgi?func=set&ISNSIP=&bServiceEnable=1&servicePort=" + port + "&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }

                req.Timeout = timeout * 1000;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("SID error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                SetErrorMessage("enableservice:" + e.Message);
                ERROR_ex = e.Message;
                return "";
            }

            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                Console.WriteLine("authentication failed");
                ERROR_auth = "Authentication failed";
                SetErrorMessage("enableservice:" + Global.authError);
                return "";
            }

            return "1";

        }

        /// <summary>
        /// Reads whether iSCSI is enabled and on which port; the values come back through the ref
        /// parameters. The return value repeats strServiceEnable: unchanged after a failed request,
        /// "false" after failed authentication, or otherwise the reply's bServiceEnable text.
        /// Request timeouts are rethrown; other failures are logged.
        /// </summary>
        public string GetISCSIStatus(ref Nas nas, int timeout, int ssl, ref string port, ref string strServiceEnable)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            string rawUrl;
            HttpWebRequest req = null;
            XDocument xmldoc = null;

            string serverPort = Convert.ToString(nas.Port);

            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/iscsi_portal_setting.cgi?func=extra_get&iSCSI_portal=1&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/iscsi_portal_setting.cgi?func=extra_get&iSCSI_portal=1&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }
                req.Timeout = timeout * 1000;

                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                Console.WriteLine("SID error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("iscsiStatus:" + e.Message);
                
                // Timeouts propagate, so callers can tell an unreachable device from other
                // failures; every other web error returns the incoming value.
                if(e.Status == WebExceptionStatus.Timeout)
                {
                    throw e;
                }            
                return strServiceEnable;
            }
            catch (Exception e)
            {
                Console.WriteLine("SID error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("iscsiStatus:" + e.Message);
                return strServiceEnable;
            }

            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                Console.WriteLine(Global.authError);
                ERROR_auth = Global.authError;
                SetErrorMessage("iscsiStatus:" + Global.authError);
                strServiceEnable = "false";
                return strServiceEnable;
            }

            // Missing elements leave the caller's current values in place.
            xe = xmldoc.XPathSelectElement("/QDocRoot/iSCSIPortal/bServiceEnable");
            if (xe != null)
            {
                strServiceEnable = xe.Value;
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot/iSCSIPortal/servicePort");
            if (xe != null)
            {
                port = xe.Value;
            }

            return strServiceEnable;

        }
        
        /// <summary>
        /// Loads the service binding configuration and refreshes ModelName and InternalModelName
        /// from the reply. It returns null for products that are not ES. For ES it appends each
        /// tagEthnet interface name to nas.Interface and returns the text of the eleventh
        /// tagService element, which VerifyServicePort reads as a decimal bit mask. Null is also
        /// returned when the request or authentication fails, and timeouts are rethrown.
        /// </summary>
        public string GetTagService(Nas nas, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            HttpWebRequest req = null;
            XDocument xmldoc = null;
            string rawUrl;

            string serverPort = Convert.ToString(nas.Port);
            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/servicebindingrequest.cgi?subfunc=service_binding&act=load_cfg&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/servicebindingrequest.cgi?subfunc=service_binding&act=load_cfg&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }
                req.Timeout = timeout * 1000;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                Console.WriteLine("GetTagService error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("GetTagService:" + e.Message);
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    throw e;
                }

                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetTagService error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("GetTagService:" + e.Message);
                return null;
            }


            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                ERROR_auth = Global.authError;
                SetErrorMessage("GetTagService:" + Global.authError);
                return null;
            }

            // Both model elements are required. A missing one leaves xe null, and the exception
            // leaves the method because this part is outside the try.
            xe = xmldoc.XPathSelectElement("/QDocRoot/model/displayModelName");
            nas.ModelName = xe.Value;

            xe = xmldoc.XPathSelectElement("/QDocRoot/model/internalModelName");
            nas.InternalModelName = xe.Value;


            // ProductType is evaluated with the model names just read, so the ES decision follows
            // this reply.
            if (nas.ProductType != Nas.EnumProductType.ES)
            {
                return null;
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot");
            IEnumerable<XElement> ifaceList = xe.Elements("tagEthnet");

            foreach (XElement iface in ifaceList)
            {
                nas.Interface.Add(iface.Value);
            }

            IEnumerable<XElement> result = xmldoc.XPathSelectElements("/QDocRoot/tagService");
            // ElementAt(10) is zero-based, so it picks the eleventh tagService element. A reply
            // with fewer throws ArgumentOutOfRangeException to the caller.
            XElement tagService = result.ElementAt(10);

            return tagService.Value;
        }

        /// <summary>
        /// Returns the ethdev value of the IPConfig entry whose IP text equals MasterIP. Returns
        /// null when no entry matches or the request or authentication failed; timeouts are
        /// rethrown.
        /// </summary>
        public string GetEthdev(Nas nas, int timeout, int ssl)
        {

            ServicePointManager.DefaultConnectionLimit = 500;
            HttpWebRequest req = null;
            XDocument xmldoc = null;
            string rawUrl;

            string serverPort = Convert.ToString(nas.Port);
            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/sysRequest.cgi?subfunc=net_setting&action=get_all_eth_ip&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/sys/sysRequest.cgi?subfunc=net_setting&action=get_all_eth_ip&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }
                req.Timeout = timeout * 1000;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                Console.WriteLine("GetEthdev error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("GetEthdev:" + e.Message);
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    throw e;
                }

                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetEthdev error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                ERROR_ex = e.Message;
                SetErrorMessage("GetEthdev:" + e.Message);
                return null;
            }


            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                Console.WriteLine(Global.authError);
                ERROR_auth = Global.authError;
                SetErrorMessage("GetEthdev:" + Global.authError);
                return null;
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot/func/ownContent");
            IEnumerable<XElement> IPConfigs = xe.Elements("IPConfig");

            // The first IPConfig whose IP equals MasterIP as text wins. An entry that lacks IP or
            // ethdev throws from inside the loop.
            foreach (XElement ipconfig in IPConfigs)
            {
                if (nas.MasterIP == ipconfig.XPathSelectElement("IP").Value)
                {
                    return ipconfig.XPathSelectElement("ethdev").Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when authentication passed, the model prefix is one CheckSupportNAS
        /// accepts, storage_v2 is "1", and, for TS products, IS_FLEXIBLE_VOLUME_SUPPORT is "1";
        /// other products pass once the storage check does. A failed request gives false, except a
        /// timeout, which is rethrown. ModelName and InternalModelName are updated along the way.
        /// </summary>
        public Boolean IsNasModelSupported(Nas nas, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            HttpWebRequest req = null;
            XDocument xmldoc = null;

            string rawUrl;

            string serverPort = Convert.ToString(nas.Port);
            if (nas.IsUsingServicePort == true)
            {
                ssl = 1;
                serverPort = Convert.ToString(nas.ServicePort);
            }

            try
            {
                if (ssl == 0)
                {
                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/disk_manage.cgi?func=model_get_limitation&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("http://" + rawUrl);
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    rawUrl = nas.MasterIP + ":" + serverPort + "/cgi-bin/disk/disk_manage.cgi?func=model_get_limitation&sid=" + nas.Sid;
                    req = (HttpWebRequest)WebRequest.Create("https://" + rawUrl);
                }

                req.Timeout = timeout * 1000;
                xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                Console.WriteLine("GetModelLimitation error on access NAS at " + nas.MasterIP + " , message=" + e.Message);

                SetErrorMessage("GetModelLimitation:" + e.Message);
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    throw e;
                }
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetModelLimitation error on access NAS at " + nas.MasterIP + " , message=" + e.Message);
                SetErrorMessage("GetModelLimitation:" + e.Message);
                return false;
            }

            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            if (xe.Value != "1")
            {
                Console.WriteLine(Global.authError);
                ERROR_auth = Global.authError;
                SetErrorMessage("GetModelLimitation:" + Global.authError);
                return false;
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot/model/displayModelName");
            if (xe == null || (!CheckSupportNAS(xe.Value)))
            {
                return false;
            }

            // ModelName is overwritten only after the new name has passed CheckSupportNAS, so the
            // ProductType check below uses it.
            nas.ModelName = xe.Value;


            xe = xmldoc.XPathSelectElement("/QDocRoot/model/internalModelName");
            if (xe != null)
                nas.InternalModelName = xe.Value;

            xe = xmldoc.XPathSelectElement("/QDocRoot/model/storage_v2");
            if (xe == null || xe.Value != "1")
            {
                return false;
            }

            xe = xmldoc.XPathSelectElement("/QDocRoot/IS_FLEXIBLE_VOLUME_SUPPORT");

            if (nas.ProductType == Nas.EnumProductType.TS)
            {
                if (xe != null && xe.Value == "1")
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the tag is null, which GetTagService returns for products that are not
        /// ES and for failed requests. Returns false when no ethdev is found, and otherwise
        /// VerifyServicePort's bit test for the interface that carries MasterIP. Both helpers are
        /// called with Global.CGI_TIMEOUT.
        /// </summary>
        public Boolean CheckServicePort(Nas nas, int timeout, int ssl)
        {
            string tag = GetTagService(nas, Global.CGI_TIMEOUT, ssl);
            if (tag == null)
            {
                return true;
            }

            string ethDev = GetEthdev(nas, Global.CGI_TIMEOUT, ssl);
            if (ethDev == null)
            {
                return false;
            }

            return VerifyServicePort(nas, tag, ethDev);
        }

        /// <summary>
        /// Treats tagService as a decimal bit mask over nas.Interface, where bit i belongs to the
        /// i-th name. With Interface eth0, eth1, eth2 and ethDev eth2, control is 1 &lt;&lt; 2 = 4;
        /// a tag of "5" (binary 101) gives 5 &amp; 4 = 4, which is true, and "3" gives false. A
        /// name not in the list leaves control at 1, so bit 0 is tested. A null tag reads as 0 and
        /// gives false, and non-numeric text throws FormatException.
        /// </summary>
        public Boolean VerifyServicePort(Nas nas, string tagService, string ethDev)
        {
            long service = Convert.ToInt64(tagService);
            long control = 0x1;

            for (int i = 0; i < nas.Interface.Count; i++)
            {
                if (nas.Interface[i] == ethDev)
                {
                    control = control << i;
                    break;
                }
            }

            Boolean ret = (service & control) != 0;

            return ret;
        }

        /// <summary>
        /// TS products never use the service port. Any other product does when one of its ports
        /// with the MasterIP address is typed ServicePort, so a device with no ports uses the
        /// normal port.
        /// </summary>
        public bool CheckIfUseServicePort(Nas nas)
        {
            if (nas.ProductType == Nas.EnumProductType.TS)
            {
                return false;
            }

            foreach (var controller in nas.ControllerList)
            {
                foreach (var port in controller.PortList)
                {
                    if ((nas.MasterIP == port.IPv4) && (port.Type == NasPortType.ServicePort))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Logs in through the device's ports in PortListByUsability order and returns the session
        /// id from the accepted reply, or ret's initial value on failure; for an ES service port it
        /// switches to HTTPS and ServicePort. A port whose device answers as standby is skipped,
        /// and the first other port becomes MasterIP. A web error other than a timeout moves on to
        /// the next port, a timeout is rethrown, and any other exception ends the attempt.
        /// </summary>
        public string NasAuthentication(Nas nas, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            string ret = "";
            HttpWebRequest req = null;
            XDocument _xmldoc = null;

            // The port list is computed once, when the loop starts, so changing MasterIP inside
            // the loop does not reorder it.
            foreach (NasPort port in nas.PortListByUsability)
            {
                try
                {
                    string serverPort = Convert.ToString(nas.Port);
                    // IsUsingServicePort is reset for each port, so only the port finally accepted
                    // decides its value.
                    nas.IsUsingServicePort = false;

                    if ((port.Type == NasPortType.ServicePort) && nas.ModelName != null && (nas.ProductType == Nas.EnumProductType.ES) )
                    {
                        ssl = 1;

                        serverPort = Convert.ToString(nas.ServicePort);
                        nas.IsUsingServicePort = true;
                    }

                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    if (ssl == 0)
                    {
                        // The username is URL-encoded as given. The password is sent as LoginPwd,
                        // base64 of its ASCII bytes, and is URL-encoded too because base64 can
                        // contain +, / and =.
                        req = (HttpWebRequest)WebRequest.Create("http://" + port.IPv4 + ":" + serverPort + "/cgi-bin/authLogin.cgi?user=" + WebUtility.UrlEncode(nas.Username) + "&pwd=" + WebUtility.UrlEncode(nas.LoginPwd));
                    }
                    else
                    {
                        req = (HttpWebRequest)WebRequest.Create("https://" + port.IPv4 + ":" + serverPort + "/cgi-bin/authLogin.cgi?user=" + WebUtility.UrlEncode(nas.Username) + "&pwd=" + WebUtility.UrlEncode(nas.LoginPwd));
                    }

                    req.Timeout = timeout * 1000;
                    _xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());
                    req.GetResponse().Close();

                    string myProtocol = (ssl == 0) ? "HTTP" : "HTTPS";
                    // A redirect to the other scheme ends the login at once, with nasForceSSL in
                    // ERROR_auth.
                    if (req.Address.Scheme.ToUpper() != myProtocol)
                    {
                        ERROR_auth = Global.nasForceSSL;
                        return "";
                    }

                    // The standby probe uses Global.CGI_TIMEOUT rather than timeout, and a probe
                    // that loaded nothing also counts as standby, so such a port is skipped.
                    if (CheckStandByAtAddNas(port.IPv4, serverPort, Global.CGI_TIMEOUT, ssl) == true)
                    {
                        continue;
                    }
                    // The accepted port becomes the master address that later requests use.
                    nas.MasterIP = port.IPv4;
                    break;

                }
                catch (WebException e)
                {
                    Console.WriteLine(e.Message);

                    if (e.Status == WebExceptionStatus.Timeout)
                    {
                        throw e;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SID error on access NAS at " + nas.MasterIP + " , message=" + e.Message);

                    ERROR_ex = e.Message;
                    SetErrorMessage("getsid:" + e.Message);
                    return "";
                }

            }

            // No reply was loaded from any port, so there is nothing to check for authentication.
            if (_xmldoc == null)
            {
                return "";
            }

            XElement xe = _xmldoc.XPathSelectElement("/QDocRoot/authPassed");

            // The last reply loaded is the one checked; after a break it is the accepted port's
            // login reply.
            if (xe.Value != "1")
            {
                Console.WriteLine(Global.authError);
                ERROR_auth = Global.authError;
                SetErrorMessage("getsid:" + Global.authError);
                return "";
            }

            // The session id is the authSid text. Without that element the result keeps its
            // initial value.
            xe = _xmldoc.XPathSelectElement("/QDocRoot/authSid");
            if (xe != null)
            {
                ret = xe.Value;
            }
            return ret;
        }

        /// <summary>
        /// check Xmldoc
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        public Boolean checkIsStandby(XDocument xmldoc)
        {
            //<QDocRoot>
            //   <is_standby><![CDATA[YES]]></is_standby> add firmware version 3.2
            //</QDocRoot>

            XElement xe = xmldoc.XPathSelectElement("/QDocRoot/is_standby");
            // Replies without is_standby count as active; only the exact uppercase text YES means
            // standby.
            if (xe == null)
            {
                return false;
            }
            return (xe.Value == "YES");
        }

        /// <summary>
        /// check remove IP
        /// </summary>
        /// <param name="checkList">取得已儲存的AddList</param>
        /// <param name="remove_ip">移除IP</param>
        /// <returns></returns>
        public bool CheckRemoveIP(ref List<Nas> checkList, string remove_ip)
        {
            // Removes only the first entry whose MasterIP equals remove_ip under ordinal
            // comparison. String.Equals treats two nulls as equal.
            bool ret = false;
            int i = 0;
            for (i = 0; i < checkList.Count; i++)
            {
                if (String.Equals(checkList[i].MasterIP, remove_ip))
                {
                    // The break right after Remove means the shifted indexes never matter.
                    checkList.Remove(checkList[i]);
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        ///     serial Number
        /// </summary>
        /// <param name="checkList">取得已儲存的AddList</param>
        /// <param name="removeSerialNumber">移除serialNumber</param>
        /// <returns></returns>
        public bool CheckRemoveSerialNumber(ref List<Nas> checkList, string removeSerialNumber)
        {
            // Removes the first Nas that owns a controller with this serial number. Returning
            // straight after Remove matters, because continuing the foreach over the changed list
            // would throw InvalidOperationException.
            foreach (var nas in checkList)
            {
                foreach (var controller in nas.ControllerList)
                {
                    if (String.Equals(controller.SerialNumber, removeSerialNumber))
                    {
                        checkList.Remove(nas);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CmdRemoveNasByIP(ref List<Nas> checkList, string removeIP)
        {
            // Returns false, with a console message, when the list is empty or no entry has that
            // MasterIP; otherwise the first match has been removed.
            bool ret = true;
            //step 1 : check list is available

            if (checkList.Count == 0)
            {
                Console.WriteLine("No information in list");
                return false;
            }

            //step 2: compare model name is available 

            ret = CheckRemoveIP(ref checkList, removeIP);
            
            if (ret == false)
            {
                Console.WriteLine("{0} not register, can not remove!", removeIP);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the first Nas in nasList that shares any controller serial number with
        /// registeredNas, comparing every pair; two null serials also count as a match. The return
        /// right after Remove keeps the foreach from continuing over the changed list.
        /// </summary>
        public bool RemoveNasByRegisteredNas(List<Nas> nasList, Nas registeredNas)
        {
            //step 1 : check list is available
            if (nasList.Count == 0)
            {
                Console.WriteLine("No information in list");
                return false;
            }

            foreach (var nas in nasList)
            {
                foreach (var controller in nas.ControllerList)
                {
                    foreach (var nasController in registeredNas.ControllerList)
                    {
                        if (String.Equals(controller.SerialNumber, nasController.SerialNumber))
                        {
                            nasList.Remove(nas);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches when a controller's serial occurs anywhere inside serialNumber. A comma-joined
        /// text like the one GetDisplayInfo builds, such as "A1,B2", therefore removes the Nas that
        /// owns either A1 or B2. A controller with a null serial makes IndexOf throw
        /// ArgumentNullException.
        /// </summary>
        public bool RemoveNasBySerialNumber(List<Nas> nasList, string serialNumber)
        {
            if (nasList.Count == 0)
            {
                return false;
            }

            foreach (var nas in nasList) 
            {
                foreach (var controller in nas.ControllerList)
                {
                    if (serialNumber.IndexOf(controller.SerialNumber) > -1)
                    {
                        nasList.Remove(nas);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// save nas to nasinfo
        /// </summary>
        /// <param name="savelist"></param>
        public void SaveNasToNasInfoList(List<Nas> savelist)
        {
            // Copies the list into a NasList and serializes it under a QDocRoot root to
            // NASInfoList.xml in the startup folder, replacing any existing file; NasList.WriteXml
            // sets the layout. An XmlTextWriter is used because WriteXml casts to that type, and
            // with a null encoding it writes UTF-8.
            NasList _nasList = new NasList();

            foreach (var nas in savelist)
            {
                _nasList.Add(nas);
            }

            string startPath = Application.StartupPath;
            string sysPath = startPath + @"\NASInfoList.xml";

            XmlSerializer serializer;
            XmlTextWriter textWriter = null;

            try
            {
                serializer = new XmlSerializer(_nasList.GetType(), new XmlRootAttribute("QDocRoot"));
                textWriter = new XmlTextWriter(sysPath, null);
                serializer.Serialize(textWriter, _nasList);
            }
            catch(Exception e)
            {
                // Save errors go only to the console and ERROR_ex. Nothing is thrown, and nothing
                // is written to the error file.
                Console.WriteLine("SaveNasToNasInfoList error on save " + sysPath + " , message=" + e.Message);
                ERROR_ex = e.Message;
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Same as SaveNasToNasInfoList, but writes NASInfoListAll.xml, the file that
        /// GetNasFromNasInfoListAll reads.
        /// </summary>
        public void SaveNasToNasInfoListAll(List<Nas> savelist)
        {
            NasList _nasList = new NasList();

            foreach (var nas in savelist)
            {
                _nasList.Add(nas);
            }

            string startPath = Application.StartupPath;
            string sysPath = startPath + @"\NASInfoListAll.xml";


            XmlSerializer serializer;
            XmlTextWriter textWriter = null;

            try
            {
                serializer = new XmlSerializer(_nasList.GetType(), new XmlRootAttribute("QDocRoot"));
                textWriter = new XmlTextWriter(sysPath, null);
                serializer.Serialize(textWriter, _nasList);
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveNasToNasInfoListAll error on save " + sysPath + " , message=" + e.Message);
                ERROR_ex = e.Message;
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                }
            }
        }
        
        

        /// <summary>
        /// Appends one line to ErrorMessage.txt in the startup folder, creating the file when it is
        /// missing. Exceptions from opening or writing the file are not caught, so they reach the
        /// caller, which may itself be running inside a catch block.
        /// </summary>
        public void SetErrorMessage(string message)
        {
            string startPath = Application.StartupPath;
            string errorPath = startPath + @"\ErrorMessage.txt";
            StreamWriter sw = new StreamWriter(errorPath, true);
            sw.WriteLine(message);
            sw.Close();
        }

        /// <summary>
        /// 這個是要找出連線的IP，不是找出授權的這個nas給應用程式，授權的nas是在checkList
        /// 這裡找出是為了判斷被刪除的IP是否正確
        /// </summary>
        /// <param name="nasList"></param>
        /// <returns></returns>
        public Boolean GetNasFromNasInfoListAll(List<Nas> nasList)
        {
            // Loads NASInfoListAll.xml into nasList. The list is cleared first, so a missing or
            // unreadable file returns false and leaves it empty; on success it holds the loaded
            // Nas objects in file order.
            NasList _nasList = new  NasList();
            string startPath = Application.StartupPath;
            string sysPath = startPath + @"\NASInfoListAll.xml";
            XmlSerializer ser;
            TextReader textReader;
            try
            {
                nasList.Clear();

                ser = new XmlSerializer(_nasList.GetType(), new XmlRootAttribute("QDocRoot"));
                // The true argument lets StreamReader choose the encoding from a byte order mark,
                // falling back to UTF-8.
                textReader = new StreamReader(sysPath, true);

                _nasList = (NasList)ser.Deserialize(textReader);
                textReader.Close();

                foreach (var nas in _nasList._items)
                {
                    nasList.Add(nas);
                }
            }
            catch(Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same loading as GetNasFromNasInfoListAll, from NASInfoList.xml into checkList. False
        /// means the file could not be read or parsed, and checkList is left empty.
        /// </summary>
        public Boolean GetNasFromNasInfoList(List<Nas> checkList)
        {
            NasList _nasList = new NasList();
            Boolean ret = true;
            string startPath = Application.StartupPath ;
            string sysPath = startPath + @"\NASInfoList.xml";
            XmlSerializer ser;
            TextReader textReader;
            try
            {
                checkList.Clear();

                ser = new XmlSerializer(_nasList.GetType(), new XmlRootAttribute("QDocRoot"));
                textReader = new StreamReader(sysPath, true);
                _nasList = (NasList)ser.Deserialize(textReader);
                textReader.Close();

                foreach (var nas in _nasList._items)
                {
                    checkList.Add(nas);
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// service start and stop
        /// </summary>
        /// <returns></returns>
        public int StartService()
        {
            // Starts the named Windows service and waits up to 10 s for it to reach Running. Any
            // failure, such as a missing service, a service already running or the wait timing
            // out, only prints a message, and the result is always 0.
            string serviceNames = "QSMIS_Provider";
            int millisec = 10000;//ms
            TimeSpan timeout = TimeSpan.FromMilliseconds(millisec);
            ServiceController service = new ServiceController(serviceNames);
            try
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                Console.WriteLine("Starting service!");
            }
            catch
            {
                Console.WriteLine("Start service Error");
            }
            return 0;
        }
        /// <summary>
        /// service start and stop
        /// </summary>
        /// <returns></returns>
        public int StopService()
        {
            // Stops the same service and waits up to 10 s for it to reach Stopped. Failures only
            // print a message, and the result is always 0.
            string serviceNames = "QSMIS_Provider";
            int millisec = 10000;//ms
            TimeSpan timeout = TimeSpan.FromMilliseconds(millisec);
            ServiceController service = new ServiceController(serviceNames);
            try
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                Console.WriteLine("Stop service OK!");
            }
            catch
            {
                Console.WriteLine("Stop service Error");
            }
            return 0;
        }

        /// <summary>
        /// Checks the firmware text against the bounds for the model's prefix from GetModelType:
        /// one range for the TS-class prefixes, another for ES, and either range for the two mixed
        /// prefixes. Bounds are compared as text with String.CompareTo, so a version passes when it
        /// sorts between the two bound strings, inclusive. Unknown prefixes, including a null one,
        /// return false, while a null modelName throws inside GetModelType.
        /// </summary>
        public Boolean CheckFirmware(string modelName, string firmware)
        {
            string modelType = GetModelType(modelName);

            switch (modelType)
            {
                case "TS":
                case "IS":
                case "SS":
                case "TVS":
                case "TBS":
                    {
                        if (firmware.CompareTo(Global.firmwareTsSmbStart) >= 0 && firmware.CompareTo(Global.firmwareTsSmbEnd) <= 0)
                        {
                            return true;
                        }
                        break;
                    }

                case "ES":
                    {
                        if (firmware.CompareTo(Global.firmwareEsStart) >= 0 && firmware.CompareTo(Global.firmwareEsEnd) <= 0) 
                        {
                            return true;
                        }
                        break;
                    }

                case "TDS":
                case "TES":
                {
                    if(((firmware.CompareTo(Global.firmwareTsSmbStart) >= 0 && firmware.CompareTo(Global.firmwareTsSmbEnd) <= 0) ||
                    (firmware.CompareTo(Global.firmwareEsStart) >= 0 && firmware.CompareTo(Global.firmwareEsEnd) <= 0)))
                    {
                        return true;
                    }
                    break;
                    }

                default:
                    {
                        return false; // Not supported
                    }
            }

            return false; // Not supported
        }

        /// <summary>
        /// Accepts a model only when its leading capital prefix is one of those listed. A null
        /// prefix from GetModelType falls to default and returns false.
        /// </summary>
        public Boolean CheckSupportNAS(string modelName)
        {
            string modelType = GetModelType(modelName);

            switch (modelType)
            {
                case "TS":
                case "IS":
                case "SS":
                case "TVS":
                case "TDS":
                case "TBS":
                case "ES":
                case "TES":
                    {
                        return true;
                    }

                default:
                    {
                        return false; // Not supported
                    }
            }
        }

        /// <summary>
        /// Same pattern as Nas.GetModelType: "AB-12" gives "AB", while a name with no non-capital
        /// after the prefix followed by at least one more character gives null.
        /// </summary>
        protected string GetModelType(string modelName)
        {
            Regex r = new Regex("^([A-Z]+)[^A-Z].+$");
            MatchCollection mc = r.Matches(modelName);
            if (mc.Count > 0)
                return mc[0].Groups[1].Value;
            else
                return null;
        }

        /// <summary>
        /// Requests the device's login page without credentials and returns whether it reports
        /// standby. It also returns true when a failure other than a timeout left no reply, so
        /// NasAuthentication skips such a port; a timeout is rethrown. Unlike checkIsStandby, it
        /// fetches the reply itself.
        /// </summary>
        public bool CheckStandByAtAddNas(string ip, string port, int timeout, int ssl)
        {
            ServicePointManager.DefaultConnectionLimit = 500;
            HttpWebRequest req = null;
            XDocument _xmldoc = null;

            // The lowercase scheme is only used to build the URI, so its case makes no difference
            // here.
            string myProtocol = (ssl == 0) ? "http" : "https";
        
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                req = (HttpWebRequest)WebRequest.Create(myProtocol + "://" + ip + ":" + port + "/cgi-bin/authLogin.cgi?");

                req.Timeout = timeout * 1000;
                _xmldoc = XDocument.Load(req.GetResponse().GetResponseStream());

                req.GetResponse().Close();
            }
            catch (WebException e)
            {
                Console.WriteLine("CheckIsStandBy error on access NAS at " + ip + " , message=" + e.Message);
                SetErrorMessage("CheckIsStandBy:"+e.Message);
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    throw e;
                }
                
            }
            catch (Exception e)
            {
                Console.WriteLine("CheckIsStandBy error on access NAS at " + ip + " , message=" + e.Message);
                SetErrorMessage("CheckIsStandBy:"+e.Message);
            }

            if (_xmldoc == null)
            {
                return true;
            }

            XElement xe = _xmldoc.XPathSelectElement("/QDocRoot/is_standby");

            if (xe == null)
            {
                return false;
            }

            return (xe.Value == "YES") ;
        }

        /// <summary>
        /// Builds display text for a Nas. The serial numbers of all controllers are comma-joined in
        /// list order. The controller with an online master port comes first: its name leads
        /// hostName, and its master address, followed by its other online addresses, leads strIP.
        /// Other controllers follow, with names separated by a blank line and addresses by line
        /// breaks. Offline ports and ports without IPv4 are ignored, and the ref strings are
        /// appended to rather than reset.
        /// </summary>
        public void GetDisplayInfo(Nas nas, ref string serialNumber, ref string hostName, ref string strIP)
        {
            string masterIP = "";
            string otherIP = "";
            string masterHost = "";
           
            foreach (var controller in nas.ControllerList)
            {
                bool isMaster = false;
                string tmpIP = "";
                serialNumber = (serialNumber == "") ? controller.SerialNumber : serialNumber + "," + controller.SerialNumber;

                foreach (var port in controller.PortList)
                {
                    // Only online ports that have an IPv4 address take part; all others are
                    // skipped.
                    if (port.Status == NasPortStatus.Online && port.IPv4 != null)
                    {
                        if (port.IsMaster)
                        {
                            isMaster = true;
                            masterIP = port.IPv4;
                        }
                        else
                        {
                            tmpIP = (tmpIP == "") ? port.IPv4 : tmpIP + System.Environment.NewLine + port.IPv4;
                        }
                    }
                }

                // masterIP is set only by an online master port, so masterHost and otherIP come
                // from the last controller that has one.
                if (isMaster == true)
                {
                    masterHost = controller.Name;

                    otherIP = (tmpIP == "") ? masterIP : masterIP + System.Environment.NewLine + tmpIP;
                }
                else
                {
                    // Controllers without an online master port collect here, with a blank line
                    // between names and one line per address.
                    hostName = (hostName == "") ? controller.Name : hostName + System.Environment.NewLine + System.Environment.NewLine + controller.Name;
                    strIP = (strIP == "") ? tmpIP : strIP + System.Environment.NewLine + tmpIP;
                }
            }

            hostName = (hostName == "") ? masterHost : masterHost + System.Environment.NewLine + System.Environment.NewLine + hostName;
            strIP = (strIP == "") ? otherIP : otherIP + System.Environment.NewLine + strIP;
        }
}
}
