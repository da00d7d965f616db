/*
 * Holds process-wide settings as public static fields: version bounds kept as dotted strings, the
 * user-facing status, prompt and error texts, and a request timeout. None of the fields is const
 * or readonly, so any code can reassign them at runtime, and a later read then returns the new
 * value instead of the initializer.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using ZENRATEC.NASInfo;
using System.Net.Sockets;
using System.ServiceProcess;

namespace ZENRATEC.NASInfo
{
    public class Global
    {
        /// <summary>
        /// Start and end bounds come in pairs per family (TsSmb and Es). Because they are strings,
        /// comparing them needs each dotted part parsed as a number: an ordinal string comparison
        /// would put "10.0.0" before "4.4.9999".
        /// </summary>
        public static string firmwareTsSmbStart = "3.9.9999";
        public static string firmwareTsSmbEnd = "4.4.9999";
        public static string firmwareEsStart = "1.0.9999";
        public static string firmwareEsEnd = "2.1.9999";

        /// <summary>
        /// Connection status texts; separate fields keep their own values, so reassigning one of
        /// the two identical "(not support)" texts leaves the other unchanged.
        /// </summary>
        public static string connectionOK = "OK";
        public static string modelNotSupport = "Model Not Supported";
        public static string connectionTimeout = "Connection Timeout: NAS could be busy now.";
        public static string modelNotSupport1 = "(not support)";
        public static string tryConnect = "Try to Connect";
        public static string firmwareNotSupport = "Firmware Not Supported";
        public static string firmwareNotSupport1 = "(not support)";
        public static string notFixedIP = "Not Fixed IP";
        public static string sslUsing = "Using";
        public static string sslNotUsing = "Not using";
        public static string authError = "Authentication failed";
        public static string connectionERROR = "Connection ERROR";

        /// <summary>
        /// Input prompts; the port message states 1 to 65535, the full range of TCP port numbers.
        /// </summary>
        public static string enterPORT = "Please enter port";
        public static string errorIPFormat = "IP format error";
        public static string errorPortFormat = "Port should be between 1~65535";
        public static string enterIP = "Please enter IP";
        public static string enterUserName = "Please enter user name";
        public static string bISCSIService = "The iSCSI service is disabled, you must enable the service and then continue the operation. Do you want to enable it or cancel the operation?";
        public static string iSCSIServiceFailed = "The iSCSI service is failed to be enable";
        public static string NASExist = "The NAS is exist!! Do you want to change it?";
        public static string qSMISMessage = "Message";
        public static string modifyError = "Modify error";
        public static string removeError = "Remove error";
        public static string changeError = "Change error";
        public static string serviceRunning = "ZENRATEC SMI-S Provider is running!";
        public static string serviceNotRunning = "ZENRATEC SMI-S Provider is not running!";
        public static string documentationMSG = "ZENRATEC SMIS-S Provider Manager helps to add ZENRATEC Turbo NAS to SMI-S Provider. Find more information  in the documentation:";
        /// <summary>
        /// The port numbers 8097 and 9500 are fixed inside these texts, so they must be edited by
        /// hand if those ports change.
        /// </summary>
        public static string noNetworkInterface = "The Network port(8097 or 9500) are not available, please check and turn off the other application which using the 8097 or 9500 port";
        public static string noNetwork = "There is no network interface available, please check it";
        public static string partialNetworkInterfaceAccept = "The provider manager is scanning network interface: ";
        public static string partialNetworkInterfaceDeny = "The provider manager can not scan network interface: ";
        public static string partialNetworkInterfaceCheck = "Please check port(8097 and 9500) which other application is using";
        public static string checkPDFReader = "Can't open the file, please check there is any kind of PDF Reader installed";
        public static string registerServicePort = "Please register with Service Port!";
        public static string nasForceSSL = "NAS forced secure connection";

        /// <summary>
        /// In seconds: each request to a NAS waits CGI_TIMEOUT * 1000 milliseconds.
        /// </summary>
        public static int CGI_TIMEOUT = 60;
    }
}
