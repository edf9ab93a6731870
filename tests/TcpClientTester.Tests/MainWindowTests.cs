using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace TcpClientTester.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartShowsAddressesGridAndSavedText()
        {
            int port = Ui.Reset("01\t02\t\r\n0a\t\r\n");
            var form = Ui.Open();

            ComboBox addresses = Ui.Get<ComboBox>(form, "cboIP");
            Assert.Equal(Dns.GetHostAddresses(Dns.GetHostName()).Length, addresses.Items.Count);
            Assert.Equal("127.0.0.1", addresses.Text);
            Assert.Equal(port, (int)Ui.Get<NumericUpDown>(form, "numPort").Value);
            Assert.NotNull(form.Icon);
            DataGridView grid = Ui.Get<DataGridView>(form, "dgvList");
            Assert.Equal(6, grid.RowCount);
            Assert.Equal(5, grid.ColumnCount);
            Assert.Equal("02", Ui.Cell(form, 0, 1).Value);
            Assert.Null(Ui.Cell(form, 0, 2).Value);
            Assert.Equal("0a", Ui.Cell(form, 1, 0).Value);
            Ui.Close(form);
        }

        [Fact]
        public void EachBatchIsLoggedAndAnsweredWithTheNextRow()
        {
            int port = Ui.Reset("01\t02\t\t04\t\r\n0A\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Assert.Contains("127.0.0.1 で、サービスを開始しました。", Ui.Log(form));

            Socket client = Ui.Connect(port);
            Assert.Equal(new byte[] { 0x01, 0x02 }, Ui.Ask(client, new byte[] { 0x10, 0x20, 0x30 }));
            Assert.Contains("「10-20-30」", Ui.Log(form));
            Assert.Equal(new byte[] { 0x0a }, Ui.Ask(client, new byte[] { 0x11 }));
            Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvList").CurrentCell.RowIndex);

            Assert.Null(Ui.Ask(client, new byte[] { 0x12 }, 1000));
            Assert.Contains("返信データがありません。", Ui.Log(form));
            client.Close();
            Ui.Close(form);
        }

        [Fact]
        public void StopClosesClientsAndClearEmptiesTheLog()
        {
            int port = Ui.Reset("01\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket client = Ui.Connect(port);
            Assert.NotNull(Ui.Ask(client, new byte[] { 0x01 }));

            Ui.Get<Button>(form, "cmdStop").PerformClick();
            Assert.True(Ui.SeesClose(client));
            Assert.Contains("サービスを停止しました。", Ui.Log(form));
            Assert.True(Ui.Get<Button>(form, "cmdStart").Enabled);

            Ui.Get<Button>(form, "cmdStatusClear").PerformClick();
            Assert.Equal("", Ui.Log(form));
            Ui.Wait(300);
            Ui.Close(form);
        }
    }
}
