/*
 * Runs the real main form inside the test process. Device.Start gives each test a fresh working
 * folder, captures standard error, resets global state and builds the form. A timer then closes
 * any dialog that opens, so key presses that show a modal dialog can return. Host stands in for
 * the host PC on loopback TCP: it splits what the program sends into lines and replies whenever
 * its callback returns text. Start and Host both change process-wide state (current directory,
 * standard error, environment variables, static fields), which is why the assembly turns off test
 * parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Symbol.MT2000.ScannerServices;
using Symbol.MT2000.UserInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SIS.Tests
{
    /// <summary>
    /// The program as Main joins it (scanner client, options, main form), driven through the
    /// form's keys. Dialogs that open are closed at once: a popup menu picks MenuChoice.
    /// </summary>
    class Device : MainForm
    {
        /// <summary>
        /// Static so Start can replace it before the form exists; Log reads it, and tests search it
        /// for the MsgBox and UIF text they expect.
        /// </summary>
        public static StringWriter Output;
        /// <summary>
        /// Stays set after ChooseFromMenu, so every later popup menu in the same test also picks
        /// this entry.
        /// </summary>
        public string MenuChoice;
        /// <summary>
        /// By default it closes only forms whose runtime type is exactly Form, not subclasses;
        /// tests widen it when another form must be closed.
        /// </summary>
        public Func<Form, bool> CloseWhen = form => form.GetType() == typeof(Form);
        private System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();

        public static Device Start()
        {
            // A new folder per test, made the current directory, so nothing written relative to it
            // carries over from an earlier test.
            string folder = Path.Combine(Path.GetTempPath(), "sis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            Output = new StringWriter();
            // Wrapped with Synchronized because writes can come from threads other than the
            // test's.
            Console.SetError(TextWriter.Synchronized(Output));
            Global.batchItems = null;
            Global.CommunicationOK = true;
            Program.scannerServicesClient = new ScannerServicesClient();
            Options.Load();
            Device device = new Device();
            // Set after the form is built, so these values hold for the test whatever construction
            // set them to; the short read timeout keeps failed exchanges quick.
            Parameters.SleepTime = 1;
            Parameters.ReadTimeout = 2000;
            Parameters.Debug = false;
            return device;
        }

        private Device()
        {
            // A Windows Forms timer ticks only while a message loop runs, such as the one inside a
            // modal ShowDialog, so dialogs close while the test call that opened them is still
            // blocked.
            closer.Interval = 20;
            closer.Tick += delegate
            {
                // Copied to a list first because closing a form changes Application.OpenForms
                // while it is being walked.
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (form == this || !CloseWhen(form)) continue;
                    ListBox menu = form.Controls.Count > 0 ? form.Controls[0] as ListBox : null;
                    // A null MenuChoice is searched for as the empty string. If no entry matches,
                    // SelectedIndex is -1 and the next line cancels the dialog instead of
                    // confirming it.
                    if (menu != null) menu.SelectedIndex = menu.FindStringExact(MenuChoice ?? "");
                    form.DialogResult = menu == null || menu.SelectedIndex >= 0 ? DialogResult.OK : DialogResult.Cancel;
                    form.Close();
                }
            };
            closer.Start();
        }

        public string Log
        {
            get { return Output.ToString(); }
        }

        public void Press(Keys key)
        {
            // Calls the form's command-key handling directly with an empty Message, so no focus or
            // real keystroke is needed.
            Message message = new Message();
            ProcessCmdKey(ref message, key);
        }

        public void ChooseFromMenu(string entry)
        {
            MenuChoice = entry;
            Press(Keys.F1);
        }

        public ScrollableListItem Row(int index)
        {
            return List.Items[index];
        }

        /// <summary>
        /// Types the text into the row's edit control and presses Enter on it.
        /// </summary>
        public void Type(int row, string text)
        {
            // The row is selected first so that the Enter applies to it.
            List.SelectedItem = Row(row);
            Row(row).EditControl.Text = text;
            Press(Keys.Enter);
        }

        protected override void Dispose(bool disposing)
        {
            closer.Dispose();
            Program.scannerServicesClient.Dispose();
            base.Dispose(disposing);
        }
    }

    static class FormsExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            // FormCollection is not generic; this yields its items as Form so they can fill a
            // List<Form>.
            foreach (Form form in forms) yield return form;
        }
    }

    /// <summary>
    /// The host PC on a free loopback port: collects each record (its lines joined by tabs) and
    /// answers it once Answer returns a reply for the lines received since the STX.
    /// </summary>
    class Host : IDisposable
    {
        public List<string> Records = new List<string>();
        /// <summary>
        /// Port 0 lets the system pick a free port, read back through LocalEndpoint.
        /// </summary>
        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private Func<List<string>, string> answer;

        public Host(Func<List<string>, string> answer)
        {
            this.answer = answer;
            listener.Start();
            Environment.SetEnvironmentVariable("HOST_ADDRESS", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Thread thread = new Thread(Serve);
            // Background, so a thread blocked in AcceptTcpClient does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Answers "##\r" once a record has the given number of lines.
        /// </summary>
        public static Host Answering(int lines)
        {
            // For example, Answering(3) fits an INVENTORY record: the lines INVENTORY, article and
            // quantity make three.
            return new Host(received => received.Count == lines ? "##\r" : null);
        }

        /// <summary>
        /// Points the program at a port where nobody listens.
        /// </summary>
        public static void Away()
        {
            // The port was free a moment ago and its listener is stopped at once, so the program's
            // connection attempts there fail.
            new Host(received => null).Dispose();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // One client at a time; each connection starts with an empty line list.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        List<string> lines = new List<string>();
                        StringBuilder line = new StringBuilder();
                        int b;
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            // Byte 2 drops whatever was gathered before it, so each record starts
                            // clean. The list is not cleared after a reply, so a later record on
                            // the same connection needs its own STX.
                            if (b == 2) { lines.Clear(); line.Length = 0; continue; }
                            if (b == '\r') continue;
                            if (b != '\n') { line.Append((char)b); continue; }
                            lines.Add(line.ToString());
                            line.Length = 0;
                            // The callback sees the lines so far after every line feed, so it
                            // decides how many lines make a complete record.
                            string reply = answer(lines);
                            if (reply == null) continue;
                            // Locked because this thread adds records while the test thread holds
                            // the same list.
                            lock (Records) Records.Add(string.Join("\t", lines));
                            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
