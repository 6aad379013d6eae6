using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;

// Mono's Windows Forms and libgdiplus are not safe to use from several threads at once: the test
// classes, which all make forms, run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AVIndexer.Tests
{
    /// <summary>
    /// What the tests share. The temporary folders are deleted when the test (or fixture) that
    /// made them is disposed.
    /// </summary>
    public class TestHelpers : IDisposable
    {
        private readonly List<string> _folders = new List<string>();

        public string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avindexer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _folders.Add(folder);
            return folder;
        }

        public virtual void Dispose()
        {
            foreach (string folder in _folders)
                Directory.Delete(folder, true);
            _folders.Clear();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>
        /// Runs action, giving answer to each message box (or form of the class named) it shows;
        /// how many it showed.
        /// </summary>
        public static int AnswerMessageBoxes(DialogResult answer, Action action, string form = "MessageBoxForm")
        {
            int asked = 0;
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == form).ToList())
                    {
                        asked++;
                        f.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
            }
            return asked;
        }
    }
}
