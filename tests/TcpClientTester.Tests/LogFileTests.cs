/*
 * Runs one start, receive and stop cycle through the main window. It then checks that status lines
 * reach the log file, reading only from the length the file had before the run.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace TcpClientTester.Tests
{
    public class LogFileTests
    {
        [Fact]
        public void StatusLinesReachTheLogFile()
        {
            // The configuration shipped in App.config writes beside the program; earlier runs' lines are passed over.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TcpClientTester.log");
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            int port = Ui.Reset("01\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket client = Ui.Connect(port);
            Assert.NotNull(Ui.Ask(client, new byte[] { 0xbe, 0xef }));
            Ui.Get<Button>(form, "cmdStop").PerformClick();
            Ui.Close(form);

            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(file))
            {
                file.Seek(start, SeekOrigin.Begin);
                string log = reader.ReadToEnd();
                Assert.Contains("DEBUG クライアント： 127.0.0.1からデータを受信しました。「be-ef」", log);
                Assert.Contains("DEBUG サービスを停止しました。", log);
            }
        }
    }
}
