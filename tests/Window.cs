using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalleTix;
using Xunit;

namespace ZENRATEC.Tests
{
    /// <summary>
    /// Runs Form_main on a UI thread of its own, as Program does, with the list files it reads
    /// from its folder seeded first; drives it as a user would and answers its message boxes.
    /// </summary>
    public sealed class Window : IDisposable
    {
        public Form_main Form;
        readonly Thread thread;

        public Window(string seed = null)
        {
            foreach (var name in new[] { "NASInfoListAll.xml", "NASInfoList.xml" })
            {
                string path = Path.Combine(Application.StartupPath, name);
                File.Delete(path);
                if (seed != null)
                    File.Copy(Path.Combine(ConsoleFolder.Built, "data", seed), path);
            }
            var shown = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                var form = new Form_main();
                form.Shown += (s, e) => shown.Set();
                // the window's first round of status checks ends by enabling Refresh: so it tells when none of them still saves the lists
                form.Load += (s, e) => Control<Button>(form, "button_refresh").Enabled = false;
                Form = form;
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.Wait(30000), "the window did not open");
        }

        public static string ListAll => File.ReadAllText(Path.Combine(Application.StartupPath, "NASInfoListAll.xml"));
        public static string List => File.ReadAllText(Path.Combine(Application.StartupPath, "NASInfoList.xml"));

        public T On<T>(Func<T> f) => (T)Form.Invoke(f);
        public void On(Action a) => Form.Invoke(a);
        /// <summary>Starts what opens a modal dialog, without waiting for it.</summary>
        public void Post(Action a) => Form.BeginInvoke(a);

        public T Control<T>(Form form, string name) where T : class
        {
            var field = form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (T)(field?.GetValue(form) ?? form.Controls.Find(name, true).First());
        }
        public T Control<T>(string name) where T : class => Control<T>(Form, name);

        public void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);

        public DataGridView Grid => Control<DataGridView>("dataGridView_NASAdded");

        /// <summary>The grid's rows as "name|model|ip|port|ssl|firmware|status", each cell's first line.</summary>
        public string[] Rows() => On(() => Grid.Rows.Cast<DataGridViewRow>()
            .Select(r => string.Join("|", Enumerable.Range(0, 7).Select(i => Convert.ToString(r.Cells[i].Value).Split('\r', '\n')[0]))).ToArray());

        /// <summary>Waits until every row's status check has ended, and the first round of them has saved the lists.</summary>
        public string[] CheckedRows()
        {
            Wait(() => Rows().Any(r => r.EndsWith("|" + ZENRATEC.NASInfo.Global.tryConnect)) ? null : "");
            Wait(() => On(() => Control<Button>("button_refresh").Enabled) ? "" : null);
            return Rows();
        }

        public static T Wait<T>(Func<T> find) where T : class
        {
            for (int i = 0; i < 300; i++)
            {
                var found = find();
                if (found != null)
                    return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException("nothing came");
        }

        public static T Open<T>() where T : Form => Wait(() => Application.OpenForms.OfType<T>().FirstOrDefault());

        /// <summary>Waits for a message box, checks its text and answers it.</summary>
        public void Answer(string text, DialogResult answer = DialogResult.OK)
        {
            var box = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"));
            Assert.Equal(text, (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            box.Invoke(new Action(() => box.DialogResult = answer));
            Closed(box);
        }

        public static void Closed(Form form) => Wait(() => Application.OpenForms.Cast<Form>().Contains(form) ? null : form);

        public void Dispose()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Reverse().ToArray())
            {
                form.Invoke(new Action(form.Close));
                // a dialog's own loop ends before its owner closes, or Mono's loop of the window never ends
                Wait(() => form.Modal ? null : form);
            }
            thread.Join(30000);
        }
    }
}
