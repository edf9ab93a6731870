using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using MainWindow = TcpClientTester.TcpClientTester;

// The tests share one WinForms UI and one Settings.Default.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TcpClientTester.Tests
{
    /// <summary>Drives the real windows: their named controls, their messages and loopback clients.</summary>
    internal static class Ui
    {
        static int port = 20000;

        /// <summary>Default settings with a small grid holding the given saved text; returns a port of the test's own.</summary>
        public static int Reset(string grid = "")
        {
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.MAX_ROW = 6;
            Properties.Settings.Default.MAX_COLUMN = 5;
            Properties.Settings.Default.RESULT_DATA = grid;
            Properties.Settings.Default.TCP_PORT = ++port;
            return port;
        }

        public static MainWindow Open()
        {
            MainWindow form = new MainWindow();
            form.Show();
            return form;
        }

        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static string Log(Form form)
        {
            return Get<TextBox>(form, "txtStatus").Text;
        }

        public static DataGridViewCell Cell(Form form, int row, int column)
        {
            return Get<DataGridView>(form, "dgvList").Rows[row].Cells[column];
        }

        /// <summary>Pumps the window's messages until the condition holds; false after 10 s.</summary>
        public static bool Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!until())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs the action; the modal dialog it opens is handed to answer, whose job is to close it.</summary>
        public static Form Dialog(Action action, Action<Form> answer)
        {
            Form dialog = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal && dialog == null)
                    {
                        dialog = f;
                        timer.Stop();
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
            return dialog;
        }

        public static Socket Connect(int port)
        {
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(IPAddress.Loopback, port);
            return client;
        }

        /// <summary>Sends one batch and returns the answer, or null when none comes within the time given.</summary>
        public static byte[] Ask(Socket client, byte[] batch, int milliseconds = 10000)
        {
            client.Send(batch);
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            if (!Pump(() => client.Available > 0 || DateTime.Now > end) || client.Available == 0) return null;
            byte[] answer = new byte[client.Available];
            client.Receive(answer);
            return answer;
        }

        /// <summary>True once the server has closed the connection.</summary>
        public static bool SeesClose(Socket client)
        {
            return Pump(() => client.Poll(0, SelectMode.SelectRead) && client.Available == 0);
        }

        /// <summary>
        /// A key pressed on the grid, through the window's KeyDown handler. Mono's grid would also move the
        /// current cell by itself, which on Windows the handler's SuppressKeyPress stops.
        /// </summary>
        public static KeyEventArgs Key(Form form, Keys keys)
        {
            KeyEventArgs e = new KeyEventArgs(keys);
            form.GetType().GetMethod("dgvList_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { Get<DataGridView>(form, "dgvList"), e });
            return e;
        }

        public static void Close(Form form)
        {
            Button stop = Get<Button>(form, "cmdStop");
            if (stop.Enabled) stop.PerformClick();
            form.Close();
        }
    }
}
