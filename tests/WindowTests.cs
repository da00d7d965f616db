/*
 * Drives the manager window through its main jobs against the Python stub: listing and checking
 * registered NAS, adding from the IP box or from a scan, removing, editing, refreshing, opening
 * the credentials dialog from a WM_COPYDATA message, and refusing bad credentials. Each test opens
 * a Window, either seeded from a data file or empty, and runs UI work on the window's thread
 * through On. Anything that opens a modal dialog is started through Post or BeginInvoke, and the
 * test then answers the message boxes in the order the window shows them. CheckedRows marks the
 * point after which the list files are safe to read.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CalleTix;
using Xunit;
using ZENRATEC.NASInfo;

namespace ZENRATEC.Tests
{
    /// <summary>The jobs of the manager window of CalleTix against the stand-in NAS, under Xvfb.</summary>
    public class WindowTests
    {
        /// <summary>
        /// The seeded list holds one NAS for each end a status check can reach: OK, failed
        /// authentication, unsupported firmware, no fixed IP and a connection error. The rows
        /// appear in the list file's order.
        /// </summary>
        [Fact]
        public void WindowListsTheRegisteredNasAndChecksEachStatus()
        {
            using (new NasStub())
            using (var window = new Window("WindowList.xml"))
            {
                Assert.Equal(new[]
                {
                    "TSNAS|TS-453A|127.0.0.11|8080|Not using|4.3.0|OK",
                    "ESNAS-A|ES1640dc|127.0.0.21|8080|Not using|2.0.0|Authentication failed",
                    "OLDNAS|TS-231|127.0.0.31|8080|Not using|5.0.0|Firmware Not Supported",
                    "DHCPNAS|TVS-671|127.0.0.41|8080|Not using|4.2.0|Not Fixed IP",
                    "GONENAS|TS-231|127.0.0.99|8080|Not using|5.0.0|Connection ERROR",
                }, window.CheckedRows());
                // CheckedRows does not wait for the service indicator, so the label and its light
                // are read after a fixed pause.
                Thread.Sleep(2500);
                Assert.Equal(Global.serviceNotRunning, window.On(() => window.Control<Label>("label_checkservice").Text));
                var light = window.On(() => (System.Drawing.Bitmap)window.Control<PictureBox>("pictureBox_checkservice").Image);
                // The light must be the red 200,0,0, sampled at pixel 5,5 of its image.
                Assert.Equal(System.Drawing.Color.FromArgb(200, 0, 0).ToArgb(), light.GetPixel(5, 5).ToArgb());
            }
        }

        /// <summary>Fills the open credentials dialog and presses OK.</summary>
        static void Submit(Window window, form_credentials dialog, string ip, string port, string user, string password)
        {
            // The texts are set synchronously, but the click is only posted, because OK can open a
            // modal message box that would keep Invoke from returning.
            dialog.Invoke(new System.Action(() =>
            {
                window.Control<TextBox>(dialog, "textBox_ip").Text = ip;
                window.Control<TextBox>(dialog, "textBox_port").Text = port;
                window.Control<TextBox>(dialog, "textBox_user").Text = user;
                window.Control<TextBox>(dialog, "textBox_password").Text = password;
            }));
            dialog.BeginInvoke(new System.Action(() => window.Control<Button>(dialog, "button_ok").PerformClick()));
        }

        /// <summary>
        /// Calls the private handler by reflection on the UI thread, with a right-button event on
        /// column 0 of the given row.
        /// </summary>
        static void RightClick(Window window, int row) =>
            window.On(() => window.Call(window.Form, "dataGridView_NASAdded_CellMouseClick", window.Grid,
                new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0))));

        [Fact]
        public void AddFromTheIpBox()
        {
            using (new NasStub())
            using (var window = new Window())
            {
                var ip = window.Control<TextBox>("textBox_ip");
                var port = window.Control<TextBox>("textBox_port");
                var ssl = window.Control<CheckBox>("checkBox_SSL");
                var add = window.Control<Button>("button_add");
                // An incomplete address leaves Add disabled.
                window.On(() => ip.Text = "127.0.0");
                Assert.False(window.On(() => add.Enabled));
                // A full address enables Add and fills in the default port.
                window.On(() => ip.Text = "127.0.0.11");
                Assert.Equal("8080", window.On(() => port.Text));
                Assert.True(window.On(() => add.Enabled));
                // Checking SSL switches the port to 443.
                window.On(() => ssl.Checked = true);
                Assert.Equal("443", window.On(() => port.Text));
                var letter = new KeyPressEventArgs('a');
                var digit = new KeyPressEventArgs('8');
                // With the KeyPress handler called directly, a letter is marked Handled and so
                // dropped, while a digit passes.
                window.On(() => { window.Call(window.Form, "textBox_port_KeyPress", port, letter); window.Call(window.Form, "textBox_port_KeyPress", port, digit); });
                Assert.True(letter.Handled);
                Assert.False(digit.Handled);
                // Resetting SSL and the port adds the NAS without SSL on 8080.
                window.On(() => { ssl.Checked = false; port.Text = "8080"; });

                // The click is posted because the credentials dialog it opens is modal.
                window.Post(() => add.PerformClick());
                var dialog = Window.Open<form_credentials>();
                // The dialog opens with the address from the IP box.
                Assert.Equal("127.0.0.11", window.On(() => window.Control<TextBox>(dialog, "textBox_ip").Text));
                Submit(window, dialog, "127.0.0.11", "8080", "admin", "admin");
                // A successful registration ends with the bISCSIService message; once it is
                // answered, the dialog closes.
                window.Answer(Global.bISCSIService);
                Window.Closed(dialog);

                // The NAS is saved to both list files under its serial, and the IP box is emptied
                // after the add.
                Assert.Equal(new[] { "TSNAS|TS-453A|127.0.0.11|8080|Not using|4.3.0|OK" }, window.CheckedRows());
                Assert.Contains("Q123TS0001", Window.ListAll);
                Assert.Contains("Q123TS0001", Window.List);
                Assert.Equal("", window.On(() => ip.Text));
            }
        }

        [Fact]
        public void ScanChooseADeviceAndAddIt()
        {
            using (new NasStub())
            using (var window = new Window())
            {
                // The click is posted because the scan form it opens is modal.
                window.Post(() => window.Control<Button>("button_Scan").PerformClick());
                var scan = Window.Open<Form_scan>();
                // While the scan form is open, the window keeps it in gForm_scan.
                Assert.Same(scan, window.Form.gForm_scan);
                var list = window.Control<ListView>(scan, "listView_nas");
                // Waits for at least four discovered devices before reading the list.
                Window.Wait(() => window.On(() => list.Items.Count) >= 4 ? list : null);
                // Rows are sorted, so the comparison does not depend on the order in which devices
                // answer; the unsupported firmware carries a "(not support)" suffix.
                var rows = window.On(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text + "|" + i.SubItems[3].Text).OrderBy(r => r).ToArray());
                Assert.Equal(new[] { "DHCPNAS|TVS-671|127.0.0.41|4.2.0", "ESNAS|ES1640dc|127.0.0.21|2.0.0", "OLDNAS|TS-231|127.0.0.31|5.0.0 (not support)", "TSNAS|TS-453A|127.0.0.11|4.3.0" }, rows);

                window.On(() => list.Items.Cast<ListViewItem>().First(i => i.SubItems[2].Text == "127.0.0.21").Selected = true);
                // The Add click opens the credentials dialog from inside the scan form's modal
                // loop, so it is posted to the scan form.
                scan.BeginInvoke(new System.Action(() => window.Control<Button>(scan, "button_add").PerformClick()));
                var dialog = Window.Open<form_credentials>();
                // Unlike an add from the IP box, a dialog opened from a scan leaves the port
                // empty.
                Assert.Equal("", window.On(() => window.Control<TextBox>(dialog, "textBox_port").Text));
                Submit(window, dialog, "127.0.0.21", "8080", "admin", "es>admin");
                window.Answer(Global.bISCSIService);
                // Registering from the scan also closes the scan form, clears gForm_scan and
                // leaves threadIndex.runIndex false.
                Window.Closed(scan);
                Assert.Null(window.Form.gForm_scan);
                Assert.False(threadIndex.runIndex);

                // The registered row must end in OK, and the list file must hold its serial.
                Assert.Equal(new[] { "ESNAS-A|ES1640dc|127.0.0.21|8080|Not using|2.0.0|OK" }, window.CheckedRows());
                Assert.Contains("Q123ES000B", Window.List);
            }
        }

        [Fact]
        public void RemoveAndEditARegisteredNas()
        {
            using (new NasStub())
            using (var window = new Window("NASInfoList.xml"))
            {
                // Both NAS in the seeded list must check OK before removal and editing start.
                Assert.Equal(2, window.CheckedRows().Count(r => r.EndsWith("|OK")));
                RightClick(window, 0);
                // Remove asks Yes or No in a modal box, so the click is posted.
                window.Post(() => window.Control<ToolStripMenuItem>("removeToolStripMenuItem").PerformClick());
                window.Answer("Do you want to remove the NAS?", DialogResult.Yes);
                // The grid is polled until one row remains; the removed serial must then be gone
                // from both list files.
                Window.Wait(() => window.Rows().Length == 1 ? "" : null);
                Assert.Equal(new[] { "ESNAS-A|ES1640dc|127.0.0.22|443|Using|2.0.0|OK" }, window.Rows());
                Assert.DoesNotContain("Q123TS0001", Window.ListAll);
                Assert.DoesNotContain("Q123TS0001", Window.List);

                RightClick(window, 0);
                window.Post(() => window.Control<ToolStripMenuItem>("editToolStripMenuItem").PerformClick());
                var dialog = Window.Open<form_credentials>();
                // Edit fills the dialog from the row, including the stored password as plain text.
                Assert.Equal(new[] { "127.0.0.22", "443", "admin", "es>admin" }, window.On(() =>
                    new[] { "textBox_ip", "textBox_port", "textBox_user", "textBox_password" }.Select(n => window.Control<TextBox>(dialog, n).Text).ToArray()));
                // Unchecking SSL before submitting moves the NAS from 443 with SSL to 8080 without
                // it.
                dialog.Invoke(new System.Action(() => window.Control<CheckBox>(dialog, "checkBox_ssl").Checked = false));
                Submit(window, dialog, "127.0.0.21", "8080", "admin", "es>admin");
                window.Answer(Global.bISCSIService);
                Window.Closed(dialog);
                Assert.Equal(new[] { "ESNAS-A|ES1640dc|127.0.0.21|8080|Not using|2.0.0|OK" }, window.CheckedRows());
                // Column 9 holds the serials of both controllers, comma-joined.
                Assert.Equal("Q123ES000A,Q123ES000B", window.On(() => window.Grid.Rows[0].Cells[9].Value));
                // The edited port must reach the full list file.
                Assert.Contains("<Port>8080</Port>", Window.ListAll);
            }
        }

        [Fact]
        public void RefreshReadsTheListFilesAgain()
        {
            using (new NasStub())
            using (var window = new Window("WindowList.xml"))
            {
                // CheckedRows also waits for the first round's saves, so overwriting the files
                // next cannot race with them.
                Assert.Equal(5, window.CheckedRows().Length);
                var refresh = window.Control<Button>("button_refresh");
                // Both list files are replaced on disk while the window stays open, so only
                // Refresh can bring the change in.
                foreach (var name in new[] { "NASInfoListAll.xml", "NASInfoList.xml" })
                    System.IO.File.Copy(System.IO.Path.Combine(ConsoleFolder.Built, "data", "NASInfoList.xml"), System.IO.Path.Combine(Application.StartupPath, name), true);
                // Refresh opens no dialog, so it can run synchronously.
                window.On(() => refresh.PerformClick());
                Assert.Equal(new[] { "TSNAS|TS-453A|127.0.0.11|8080|Not using|4.3.0|OK", "ESNAS-A|ES1640dc|127.0.0.22|443|Using|2.0.0|OK" }, window.CheckedRows());
            }
        }

        [Fact]
        public void CopyDataMessageOpensTheDialogInReceiveMode()
        {
            // No stub is started, because the message alone must open the dialog.
            using (var window = new Window())
            {
                System.Action<string> send = address =>
                {
                    // cbData counts the ANSI string plus its terminating zero, so a 10-character
                    // address gives 11.
                    var data = new Form_main.COPYDATASTRUCT { lpData = Marshal.StringToHGlobalAnsi(address), cbData = address.Length + 1 };
                    // The structure is copied into unmanaged memory so that its pointer can travel
                    // as the message's LParam.
                    System.IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                    Marshal.StructureToPtr(data, pointer, false);
                    var message = Message.Create(window.Form.Handle, Form_main.WM_COPYDATA, (System.IntPtr)77, pointer);
                    // WndProc is protected, so it is invoked by reflection; posting the call keeps
                    // the modal dialog it opens from blocking the test.
                    window.Post(() => window.Call(window.Form, "WndProc", message));
                };
                send("127.0.0.11");
                var dialog = Window.Open<form_credentials>();
                var ip = window.Control<TextBox>(dialog, "textBox_ip");
                Window.Wait(() => window.On(() => ip.Text) == "127.0.0.11" ? "" : null);
                // A dialog opened by the message leaves the port empty.
                Assert.Equal("", window.On(() => window.Control<TextBox>(dialog, "textBox_port").Text));
                // A second message must fill the dialog already open instead of opening another.
                send("127.0.0.12");
                Window.Wait(() => window.On(() => ip.Text) == "127.0.0.12" ? "" : null);
                Assert.Single(Application.OpenForms.OfType<form_credentials>());
            }
        }

        [Fact]
        public void CredentialsDialogRefusesWhatItCannotRegister()
        {
            using (new NasStub())
            using (var window = new Window("NASInfoList.xml"))
            {
                // Waits for the first round's saves, so they cannot change the file after the
                // snapshot below.
                window.CheckedRows();
                string before = Window.ListAll;
                // With the IP box empty, the Add handler is called directly and must refuse with
                // the address format message.
                window.Post(() => window.Call(window.Form, "button_add_Click", null, System.EventArgs.Empty));
                window.Answer(Global.errorIPFormat);
                window.On(() => { window.Control<TextBox>("textBox_ip").Text = "127.0.0.12"; });
                window.Post(() => window.Control<Button>("button_add").PerformClick());
                var dialog = Window.Open<form_credentials>();
                // Each entry gives the ip, port, user and password, then the message that must
                // refuse them. The cases run from missing fields and bad formats through failed
                // login and an unreachable address to the service-port and unsupported-firmware
                // messages. The dialog stays open for the next entry.
                foreach (var refused in new[]
                {
                    new[] { "", "8080", "admin", "admin", Global.enterIP },
                    new[] { "127.0.0", "8080", "admin", "admin", Global.errorIPFormat },
                    new[] { "127.0.0.12", "", "admin", "admin", Global.enterPORT },
                    new[] { "127.0.0.12", "65536", "admin", "admin", Global.errorPortFormat },
                    new[] { "127.0.0.12", "8080", "", "admin", Global.enterUserName },
                    new[] { "127.0.0.12", "8080", "admin", "wrong", Global.authError },
                    new[] { "127.0.0.99", "8080", "admin", "admin", Global.connectionERROR },
                    new[] { "127.0.0.22", "8080", "admin", "es>admin", Global.registerServicePort },
                    new[] { "127.0.0.31", "8080", "admin", "admin", Global.firmwareNotSupport },
                })
                {
                    Submit(window, dialog, refused[0], refused[1], refused[2], refused[3]);
                    window.Answer(refused[4]);
                }
                // Valid input now raises the NASExist question; answering No keeps the dialog open
                // for another try.
                Submit(window, dialog, "127.0.0.12", "8080", "admin", "admin");
                window.Answer(Global.NASExist, DialogResult.No);
                Submit(window, dialog, "127.0.0.12", "8080", "admin", "admin");
                window.Answer(Global.NASExist, DialogResult.Yes);
                // Cancelling the service message must leave the full list file unchanged and the
                // dialog still open.
                window.Answer(Global.bISCSIService, DialogResult.Cancel);
                Assert.Equal(before, Window.ListAll);
                Assert.Contains(dialog, Application.OpenForms.Cast<Form>());
            }
        }
    }
}
