/*
 * Opens the settings dialog from the main window's config button and answers it through its named
 * controls. OK must store the connection maximum, and Cancel must leave the saved value alone.
 */
using System.Windows.Forms;
using Xunit;

namespace TcpClientTester.Tests
{
    public class ConfigFormTests
    {
        static void Answer(Form dialog, int maxClientSocket, string button)
        {
            ((NumericUpDown)dialog.Controls["numMaxClientSocket"]).Value = maxClientSocket;
            ((Button)dialog.Controls[button]).PerformClick();
        }

        [Fact]
        public void ConfigSavesOnOkAndLeavesAllOnCancel()
        {
            Ui.Reset();
            var form = Ui.Open();
            Button config = Ui.Get<Button>(form, "cmdConfig");

            Assert.IsType<ConfigForm>(Ui.Dialog(() => config.PerformClick(), d => Answer(d, 5, "cmdOK")));
            // Reload rereads the stored settings, so the assertion proves Save ran, not just an
            // in-memory assignment.
            Properties.Settings.Default.Reload();
            Assert.Equal(5, Properties.Settings.Default.MAX_CLIENT_SOCKET);

            Ui.Dialog(() => config.PerformClick(), d => Answer(d, 7, "cmdCancel"));
            Assert.Equal(5, Properties.Settings.Default.MAX_CLIENT_SOCKET);
            Ui.Close(form);
        }
    }
}
