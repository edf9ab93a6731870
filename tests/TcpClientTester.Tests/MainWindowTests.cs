/*
 * Drives the main window through the Ui helper, where each test resets settings to a 6-row,
 * 5-column grid with its own saved text and port. Saved text is rows ending in CRLF, with each hex
 * cell followed by a tab. The tests cover how that text fills the grid, which row answers each
 * received batch, and how connections are limited and closed. They also cover grid keys, and the
 * saving on close that the next start restores.
 */
using System.Net;
using System.Linq;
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
            // Only two rows are saved, but the grid still has six rows from MAX_ROW and five
            // columns from MAX_COLUMN.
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
            // A cell absent from the saved text stays null, not an empty string.
            Assert.Null(Ui.Cell(form, 0, 2).Value);
            Assert.Equal("0a", Ui.Cell(form, 1, 0).Value);
            Ui.Close(form);
        }

        [Fact]
        public void EachBatchIsLoggedAndAnsweredWithTheNextRow()
        {
            int port = Ui.Reset("01\t02\t\t04\t\r\n0A\t\r\n01\t02\t03\t04\t05\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Assert.Contains("127.0.0.1 で、サービスを開始しました。", Ui.Log(form));

            Socket client = Ui.Connect(port);
            // Row 0 answers the first batch and ends at its first empty cell, so 01 02 are sent
            // and the 04 after the gap is not.
            Assert.Equal(new byte[] { 0x01, 0x02 }, Ui.Ask(client, new byte[] { 0x10, 0x20, 0x30 }));
            Assert.Contains("「10-20-30」", Ui.Log(form));
            // The next batch gets row 1; uppercase 0A in the saved text gives byte 0x0a.
            Assert.Equal(new byte[] { 0x0a }, Ui.Ask(client, new byte[] { 0x11 }));
            // A row filled to its last column is sent whole.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05 }, Ui.Ask(client, new byte[] { 0x12 }));
            // After three answers the current row is 3, one past the last row sent.
            Assert.Equal(3, Ui.Get<DataGridView>(form, "dgvList").CurrentCell.RowIndex);

            // Row 3 is empty, so nothing arrives within a second and the log reports that there is
            // no reply data.
            Assert.Null(Ui.Ask(client, new byte[] { 0x13 }, 1000));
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
            // Stop closes the server end of the accepted connection, which the client sees as
            // readable with nothing to read.
            Assert.True(Ui.SeesClose(client));
            Assert.Contains("サービスを停止しました。", Ui.Log(form));
            Assert.True(Ui.Get<Button>(form, "cmdStart").Enabled);

            Ui.Get<Button>(form, "cmdStatusClear").PerformClick();
            Assert.Equal("", Ui.Log(form));
            Ui.Close(form);
        }

        [Fact]
        public void StartWithAnAddressBeyondTheListOrAPortInUseWarnsInstead()
        {
            int port = Ui.Reset();
            var form = Ui.Open();
            // The list shrank since the window opened: the chosen index is no longer there.
            System.Data.DataTable addresses = Ui.Get<System.Data.DataTable>(form, "dtCbo");
            // The new row's value equals its own index; with two rows already in the table, it
            // gets value 2, and selecting Count - 1 = 2 picks it.
            addresses.Rows.Add("127.0.0.1", addresses.Rows.Count);
            Ui.Get<ComboBox>(form, "cboIP").SelectedValue = addresses.Rows.Count - 1;

            Form warning = Ui.Dialog(() => Ui.Get<Button>(form, "cmdStart").PerformClick(), d => d.Close());
            // The warning is captioned with the window title, and Start stays enabled without
            // logging anything.
            Assert.Equal(form.Text, warning.Text);
            Assert.True(Ui.Get<Button>(form, "cmdStart").Enabled);
            Assert.Equal("", Ui.Log(form));

            Ui.Get<ComboBox>(form, "cboIP").SelectedValue = 0;
            // A socket already listening on the same loopback port makes Start warn; once it
            // closes, the same settings start the service.
            Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            other.Bind(new IPEndPoint(IPAddress.Loopback, port));
            other.Listen(1);
            Assert.NotNull(Ui.Dialog(() => Ui.Get<Button>(form, "cmdStart").PerformClick(), d => d.Close()));
            Assert.True(Ui.Get<Button>(form, "cmdStart").Enabled);
            other.Close();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Assert.Contains("サービスを開始しました。", Ui.Log(form));
            Ui.Close(form);
        }

        [Fact]
        public void TheLastRowIsNeverSent()
        {
            int port = Ui.Reset("01\t\r\n01\t\r\n01\t\r\n01\t\r\n01\t\r\n01\t\r\n");
            var form = Ui.Open();
            // Row 5 is the grid's last row, so with the current cell there the first batch is not
            // answered and the log says the sheet's maximum row was exceeded.
            Ui.Get<DataGridView>(form, "dgvList").CurrentCell = Ui.Cell(form, 5, 0);
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket client = Ui.Connect(port);

            Assert.Null(Ui.Ask(client, new byte[] { 0x01 }, 1000));
            Assert.Contains("スプレッドシートの最大行を超えました。", Ui.Log(form));
            client.Close();
            Ui.Close(form);
        }

        [Fact]
        public void SingleConnectionListensAgainAfterTheClientLeaves()
        {
            int port = Ui.Reset("01\t\r\n02\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket first = Ui.Connect(port);
            Assert.Equal(new byte[] { 0x01 }, Ui.Ask(first, new byte[] { 0x10 }));
            // With multi-connect off, a second client is refused while the first is connected.
            Assert.Throws<SocketException>(() => Ui.Connect(port));

            first.Close();
            // Waiting for the disconnect log line before connecting again keeps the second connect
            // from racing the server's cleanup.
            Assert.True(Ui.Pump(() => Ui.Log(form).Contains("切断されました。")));
            Socket second = Ui.Connect(port);
            Assert.Equal(new byte[] { 0x02 }, Ui.Ask(second, new byte[] { 0x20 }));
            second.Close();
            Ui.Close(form);
        }

        [Fact]
        public void SeveralConnectionsUpToTheMaximum()
        {
            int port = Ui.Reset("01\t\r\n02\t\r\n");
            var form = Ui.Open();
            Ui.Get<CheckBox>(form, "chkIsMultiConnect").Checked = true;
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket first = Ui.Connect(port);
            Socket second = Ui.Connect(port);
            Socket third = Ui.Connect(port);

            // The log reports a maximum of 2, so the third connection completes and then the
            // server closes it.
            Assert.True(Ui.SeesClose(third));
            Assert.Contains("クライアントソケットの割り当て最大数「2」を超えました", Ui.Log(form));
            // The clients share one current row: the first answer is row 0, the next row 1.
            Assert.Equal(new byte[] { 0x01 }, Ui.Ask(first, new byte[] { 0x10 }));
            Assert.Equal(new byte[] { 0x02 }, Ui.Ask(second, new byte[] { 0x20 }));
            first.Close();
            second.Close();
            third.Close();
            Ui.Close(form);
        }

        [Fact]
        public void SendSendsTheCurrentRowToTheClient()
        {
            // Each cell is two hex digits, so a1 and b2 become bytes 0xa1 and 0xb2.
            int port = Ui.Reset("a1\tb2\t\r\n");
            var form = Ui.Open();
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            Socket client = Ui.Connect(port);
            // Send needs an accepted client, so the click waits until the accept line is logged.
            Assert.True(Ui.Pump(() => Ui.Log(form).Contains("接続を受付けました。")));

            Ui.Get<Button>(form, "cmdSend").PerformClick();
            Assert.True(Ui.Pump(() => client.Available == 2));
            byte[] received = new byte[2];
            client.Receive(received);
            Assert.Equal(new byte[] { 0xa1, 0xb2 }, received);
            client.Close();
            Ui.Close(form);
        }

        [Fact]
        public void SendWarnsWithoutOneConnectedClient()
        {
            Ui.Reset("01\t\r\n");
            var form = Ui.Open();
            Button send = Ui.Get<Button>(form, "cmdSend");
            Ui.Get<CheckBox>(form, "chkIsMultiConnect").Checked = true;
            // With multi-connect on, Send warns in a dialog captioned by the window title.
            Assert.Equal(form.Text, Ui.Dialog(() => send.PerformClick(), d => d.Close()).Text);

            Ui.Get<CheckBox>(form, "chkIsMultiConnect").Checked = false;
            Assert.Equal(form.Text, Ui.Dialog(() => send.PerformClick(), d => d.Close()).Text);
            // A refused Send leaves the current row at 0.
            Assert.Equal(0, Ui.Get<DataGridView>(form, "dgvList").CurrentCell.RowIndex);
            Ui.Close(form);
        }

        [Fact]
        public void GridTakesHexPastesDeletesAndJumps()
        {
            Ui.Reset();
            var form = Ui.Open();
            DataGridView grid = Ui.Get<DataGridView>(form, "dgvList");
            Ui.Cell(form, 3, 0).Value = "zz";
            Ui.Cell(form, 3, 1).Value = "1f";
            // Text that is not hex is blanked to an empty string, while valid hex is kept as
            // typed.
            Assert.Equal("", Ui.Cell(form, 3, 0).Value);
            Assert.Equal("1f", Ui.Cell(form, 3, 1).Value);

            // The paste starts at row 0 and splits a line on tabs, hyphens, colons and spaces, and
            // rows on line breaks. The blank middle line is skipped, so 0a lands in row 1.
            Clipboard.SetText("01\t02-03:04 05\r\n\r\n0a");
            Ui.Key(form, Keys.Control | Keys.V);
            Assert.Equal(new object[] { "01", "02", "03", "04", "05" }, new[] { 0, 1, 2, 3, 4 }.Select(c => Ui.Cell(form, 0, c).Value));
            Assert.Equal("0a", Ui.Cell(form, 1, 0).Value);

            // Ctrl+Right goes to the first empty cell after the data, capped at the last column:
            // column 4 in the full row 0, column 1 in row 1.
            Assert.True(Ui.Key(form, Keys.Control | Keys.Right).SuppressKeyPress);
            Assert.Equal(4, grid.CurrentCell.ColumnIndex);
            grid.CurrentCell = Ui.Cell(form, 1, 0);
            Assert.True(Ui.Key(form, Keys.Control | Keys.Right).SuppressKeyPress);
            Assert.Equal(1, grid.CurrentCell.ColumnIndex);
            grid.CurrentCell = Ui.Cell(form, 0, 0);
            // Rows 0 and 1 hold 01 and 0a in column 0, and row 2 is empty, so Ctrl+Down lands on
            // row 2.
            Assert.True(Ui.Key(form, Keys.Control | Keys.Down).SuppressKeyPress);
            Assert.Equal(2, grid.CurrentCell.RowIndex);

            grid.ClearSelection();
            Ui.Cell(form, 0, 1).Selected = true;
            Ui.Cell(form, 0, 2).Selected = true;
            // Delete clears only the selected cells to null, so 04 in the unselected column 3
            // survives.
            Ui.Key(form, Keys.Delete);
            Assert.Null(Ui.Cell(form, 0, 1).Value);
            Assert.Null(Ui.Cell(form, 0, 2).Value);
            Assert.Equal("04", Ui.Cell(form, 0, 3).Value);
            Ui.Close(form);
        }

        [Fact]
        public void CloseSavesAndTheNextStartRestoresAndListens()
        {
            // Moving the port away from the one Reset stored means the saved TCP_PORT can only
            // come from the spinner.
            int port = Ui.Reset() + 1000;
            var form = Ui.Open();
            for (int column = 0; column < 5; column++)
            {
                Ui.Cell(form, 0, column).Value = "0" + column;
            }
            Ui.Cell(form, 1, 0).Value = "0a";
            Ui.Get<NumericUpDown>(form, "numPort").Value = port;
            Ui.Get<Button>(form, "cmdStart").PerformClick();
            // Closing while the service runs stores the grid, port, interface index and the
            // running state.
            form.Close();
            // The program ends here, and its listener with it.
            Ui.Get<Socket>(form, "soc_Srv").Close();

            // Each cell, including a row's last, is followed by a tab, and each non-empty row by
            // CRLF; the four empty rows are left out.
            Assert.Equal("00\t01\t02\t03\t04\t\r\n0a\t\r\n", Properties.Settings.Default.RESULT_DATA);
            Assert.Equal(port, Properties.Settings.Default.TCP_PORT);
            Assert.Equal(0, Properties.Settings.Default.IF_NUMBER);
            Assert.True(Properties.Settings.Default.IS_START_FORMLOAD);

            // The new window restores the grid and, with IS_START_FORMLOAD saved true, listens at
            // load, so Stop is enabled and the first batch gets row 0.
            form = Ui.Open();
            Assert.Equal("0a", Ui.Cell(form, 1, 0).Value);
            Assert.True(Ui.Get<Button>(form, "cmdStop").Enabled);
            Socket client = Ui.Connect(port);
            Assert.Equal(new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04 }, Ui.Ask(client, new byte[] { 0x10 }));
            client.Close();
            Ui.Close(form);
        }
    }
}
