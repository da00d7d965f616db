/*
 * Collects address, port, SSL flag and login for a NAS from a ListViewItem, checks them, and
 * registers the NAS in the main window's lists. OK checks the fields in order, builds a
 * NasUtil.Nas and calls RegisterNAS. RegisterNAS logs in, checks the service port, reads system
 * info, checks model and firmware, asks before replacing a NAS with a known serial number, makes
 * sure iSCSI is on, then saves both lists and updates the main window. Every failed step warns and
 * returns with the dialog still open. DialogResult becomes OK only at the very end.
 */
using ZENRATEC.NASInfo;
using System;
using System.Net;
using System.Windows.Forms;

namespace CalleTix
{
    public partial class form_credentials : Form
    {
        // Sub-items of the item handed in: 2 IP, 4 port, 5 SSL, 6 where it comes from
        // ("main", "modify", "receive" or "scan"), 7 user, 8 password, 9 the sender.
        private ListViewItem nasItem;
        /// <summary>
        /// Its nasUtil holds nasList and authNASList, which RegisterNAS changes and saves.
        /// </summary>
        private Form_main form_main;
        /// <summary>
        /// "modify" skips the replace question and picks modifyError; "main" clears the main
        /// window's input after saving.
        /// </summary>
        private string source;

        public form_credentials(ListViewItem item, Form_main form_main)
        {
            InitializeComponent();
            form_credentials_update(item, form_main);
        }

        /// <summary>
        /// Public, so an open dialog can be refilled from another item; every field is overwritten.
        /// </summary>
        public void form_credentials_update(ListViewItem item, Form_main form_main)
        {
            this.nasItem = item;
            this.form_main = form_main;
            this.source = SubItem(6);

            // A NAS with more than one address lists them a line each: the first is the one to use.
            textBox_ip.Text = SubItem(2).Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None)[0];
            // A scan item has an empty port, so the box stays empty unless setting the SSL box
            // below fills it.
            textBox_port.Text = SubItem(4);
            // Case-insensitive: "True", "true" and "TRUE" check the box; anything else, including
            // "", leaves it unchecked. Setting true here raises CheckedChanged.
            checkBox_ssl.Checked = SubItem(5).ToLower() == "true";
            textBox_user.Text = SubItem(7);
            textBox_password.Text = SubItem(8);
        }

        private string SubItem(int index)
        {
            // A missing sub-item reads as "" instead of throwing. A scan item has only sub-items 0
            // to 6, so user and password start empty.
            return (index < nasItem.SubItems.Count) ? nasItem.SubItems[index].Text : "";
        }

        private void Warn(string message)
        {
            MessageBox.Show(message, Global.qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Fills a default port only when the item brought none: 443 with SSL, 8080 without. A port
        /// from the item is never overwritten.
        /// </summary>
        private void checkBox_ssl_CheckedChanged(object sender, EventArgs e)
        {
            if (SubItem(4) == "")
            {
                textBox_port.Text = checkBox_ssl.Checked ? "443" : "8080";
            }
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // The checks use the main window's NasUtil; RegisterNAS uses a new one.
            NasUtil nasUtil = form_main.nasUtil;

            // Stops at the first failure: empty IP, IP format, empty port, port format, empty
            // user. An empty password is allowed.
            if (textBox_ip.Text == "")
            {
                Warn(Global.enterIP);
                return;
            }
            if (!nasUtil.IsValidIP(textBox_ip.Text))
            {
                Warn(Global.errorIPFormat);
                return;
            }
            if (textBox_port.Text == "")
            {
                Warn(Global.enterPORT);
                return;
            }
            if (!nasUtil.IsValidPort(textBox_port.Text))
            {
                Warn(Global.errorPortFormat);
                return;
            }
            if (textBox_user.Text == "")
            {
                Warn(Global.enterUserName);
                return;
            }

            NasUtil.Nas targetNAS = new NasUtil.Nas();
            targetNAS.MasterIP = textBox_ip.Text;
            targetNAS.Port = Convert.ToInt32(textBox_port.Text);
            targetNAS.HttpsEnabled = checkBox_ssl.Checked;
            targetNAS.Username = textBox_user.Text;
            targetNAS.Password = textBox_password.Text;
            // The NasUtil calls take HTTPS as 1 or 0.
            int https = targetNAS.HttpsEnabled ? 1 : 0;

            // The finally block restores the cursor whether RegisterNAS returns, warns or throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                RegisterNAS(targetNAS, https);
            }
            catch (WebException ex)
            {
                // Only WebException is caught here. A timeout gets connectionTimeout and any other
                // status gets connectionERROR; other exception types pass on.
                Warn(ex.Status == WebExceptionStatus.Timeout ? Global.connectionTimeout : Global.connectionERROR);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void RegisterNAS(NasUtil.Nas targetNAS, int https)
        {
            // The warnings below read ERROR_auth from this instance.
            NasUtil checkNasUtil = new NasUtil();

            /* 1: NAS Login */
            targetNAS.Sid = checkNasUtil.NasAuthentication(targetNAS, Global.CGI_TIMEOUT, https);
            // An empty Sid means the login failed. ERROR_auth is shown when set, otherwise the
            // generic connection error.
            if (targetNAS.Sid == "")
            {
                Warn(checkNasUtil.ERROR_auth != "" ? checkNasUtil.ERROR_auth : Global.connectionERROR);
                return;
            }

            /* 2: Check service port */
            if (checkNasUtil.CheckServicePort(targetNAS, Global.CGI_TIMEOUT, https) == false)
            {
                Warn(checkNasUtil.ERROR_auth != "" ? checkNasUtil.ERROR_auth : Global.registerServicePort);
                return;
            }

            /* 3: Get NAS info and check the model and firmware */
            string sysinfo = checkNasUtil.GetNasSysInfo(ref targetNAS, Global.CGI_TIMEOUT, https);
            // Any result other than "OK" is itself the text of the warning.
            if (sysinfo != "OK")
            {
                Warn(sysinfo);
                return;
            }
            if (!checkNasUtil.CheckSupportNAS(targetNAS.ModelName))
            {
                Warn(Global.modelNotSupport);
                return;
            }
            if (!checkNasUtil.CheckFirmware(targetNAS.ModelName, targetNAS.Firmware))
            {
                Warn(Global.firmwareNotSupport);
                return;
            }

            /* 4: A NAS whose serial number is registered is replaced */
            bool same = false;
            // same becomes true when any controller serial of any saved NAS equals any serial of
            // the new one. For example, saved Q1 and Q2 against new Q2 gives a match. The loops
            // run to the end rather than stopping at the first match.
            foreach (NasUtil.Nas savedNas in form_main.nasUtil.nasList)
            {
                foreach (NasUtil.NasController savedCtrl in savedNas.ControllerList)
                {
                    foreach (NasUtil.NasController newCtrl in targetNAS.ControllerList)
                    {
                        if (savedCtrl.SerialNumber == newCtrl.SerialNumber)
                        {
                            same = true;
                        }
                    }
                }
            }
            // A modify expects to replace, so it is not asked. Elsewhere, No abandons with nothing
            // saved.
            if (same && source != "modify")
            {
                if (MessageBox.Show(Global.NASExist, Global.qSMISMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
            }

            // The result of this call is not checked.
            checkNasUtil.GetIPType(ref targetNAS, Global.CGI_TIMEOUT, https);

            /* 5: The iSCSI service must be on */
            string iSCSIPort = "";
            string serviceEnable = "";
            checkNasUtil.GetISCSIStatus(ref targetNAS, Global.CGI_TIMEOUT, https, ref iSCSIPort, ref serviceEnable);
            // Any value but "1" counts as off. The user may cancel, or have the service enabled on
            // the port GetISCSIStatus returned; that call must return "1" to go on.
            if (serviceEnable != "1")
            {
                if (MessageBox.Show(Global.bISCSIService, Global.qSMISMessage, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    return;
                }
                if (checkNasUtil.EnableiSCSISService(ref targetNAS, Global.CGI_TIMEOUT, https, iSCSIPort) != "1")
                {
                    Warn(Global.iSCSIServiceFailed);
                    return;
                }
            }

            /* 6: Save to both lists */
            if (same)
            {
                // Existing entries are removed only on a serial match; a new NAS is only appended.
                form_main.nasUtil.RemoveNasByRegisteredNas(form_main.nasUtil.nasList, targetNAS);
                form_main.nasUtil.RemoveNasByRegisteredNas(form_main.nasUtil.authNASList, targetNAS);
            }
            // Both lists get the same object, and both are saved before the main window is
            // touched.
            form_main.nasUtil.nasList.Add(targetNAS);
            form_main.nasUtil.authNASList.Add(targetNAS);
            form_main.nasUtil.SaveNasToNasInfoListAll(form_main.nasUtil.nasList);
            form_main.nasUtil.SaveNasToNasInfoList(form_main.nasUtil.authNASList);

            /* 7: Show it in the main window */
            if (same)
            {
                try
                {
                    // A failure while updating the existing row only warns: the NAS is already
                    // saved and the dialog still closes with OK.
                    form_main.updateModifyListViewAddedNAS(targetNAS);
                }
                catch
                {
                    Warn(source == "modify" ? Global.modifyError : Global.changeError);
                }
            }
            else
            {
                form_main.updateAddListViewAddedNAS(targetNAS);
            }
            if (source == "main")
            {
                form_main.clearTextinfo();
            }

            // The only place that sets OK, which is what makes Form_scan close itself.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            // Closing a modal dialog without setting a result makes ShowDialog return Cancel.
            Close();
        }
    }
}
