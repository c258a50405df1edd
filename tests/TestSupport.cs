using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows, the settings file and the print queue are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dalteno.Tests
{
    /// <summary>
    /// Helpers for the tests: a UI thread, HTTP calls, reflection on private handlers.
    /// </summary>
    internal static class TestSupport
    {
        public class Response
        {
            public int Status;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        private static readonly Control UiThread = StartUiThread();

        /// <summary>
        /// One STA thread with a message loop holds every window of the run, as in the program,
        /// where the synchronization context that await returns through is made once.
        /// </summary>
        private static Control StartUiThread()
        {
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.WaitOne(60000)) throw new InvalidOperationException("No UI thread: is DISPLAY an X server?");
            return control;
        }

        /// <summary>
        /// Runs the action on the UI thread and rethrows its failure.
        /// </summary>
        public static void Sta(Action action)
        {
            Exception error = null;
            IAsyncResult done = UiThread.BeginInvoke((Action)(() => { try { action(); } catch (Exception ex) { error = ex; } }));
            Assert.True(done.AsyncWaitHandle.WaitOne(120000), "UI thread timed out");
            if (error != null) throw new Exception(error.Message, error);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "etiket-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// One HTTP/1.1 request on its own connection, read until the server closes it.
        /// </summary>
        public static Response Send(string method, string url, string body = null)
        {
            var uri = new Uri(url);
            byte[] content = Encoding.UTF8.GetBytes(body ?? "");
            using (var client = new TcpClient(uri.Host, uri.Port) { ReceiveTimeout = 60000 })
            using (NetworkStream stream = client.GetStream())
            using (var all = new MemoryStream())
            {
                byte[] head = Encoding.ASCII.GetBytes(method + " " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority +
                    "\r\nContent-Length: " + content.Length + "\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
                stream.CopyTo(all);

                byte[] raw = all.ToArray();
                string text = Encoding.ASCII.GetString(raw);
                int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string[] lines = text.Substring(0, end).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var resp = new Response { Status = int.Parse(lines[0].Split(' ')[1]), Body = raw.Skip(end + 4).ToArray() };
                foreach (string line in lines.Skip(1))
                    resp.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                return resp;
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null) type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Processes window messages until the condition holds or ten seconds pass.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Answers the next modal message box with the given result from a timer on this thread.
        /// </summary>
        public static void AnswerNextDialog(DialogResult answer)
        {
            var existing = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !existing.Contains(f) && f.Modal);
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                dialog.DialogResult = answer;
            };
            timer.Start();
        }
    }
}
