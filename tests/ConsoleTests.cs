using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MWControls;
using WirelessWizard;
using Xunit;

namespace Tests
{
    public class ConsoleTests
    {
        static string[] SoftwareKeys()
        {
            // A missing key yields an empty list, so the before/after comparison still holds.
            using (RegistryKey software = Registry.LocalMachine.OpenSubKey("SOFTWARE"))
                return software == null ? new string[0] : software.GetSubKeyNames().OrderBy(n => n).ToArray();
        }

        [Fact]
        public void StartBuildsTheWindowFromItsResourcesAndStopsAtTheLicenceCheck()
        {
            // A snapshot of HKLM\SOFTWARE subkey names, compared after start, shows that starting
            // adds no registry keys even though the licence check fails.
            string[] before = SoftwareKeys();
            using (var c = ConsoleForm.Create())
            {
                Assert.Single(c.Dialogs);
                Assert.StartsWith("Program Alert: Please reinstall", c.Dialogs[0]);
                Assert.False(c.Get<bool>("bValidLicense"));
                Assert.Equal(before, SoftwareKeys());

                Assert.Equal("Wi-Fi Access Manager", c.Form.Text);
                var tree = c.Get<MWTreeView>("treeViewWizard");
                Assert.Equal(11, tree.ImageList.Images.Count);
                Assert.NotNull(tree.SelNodes);
                Assert.Equal("Query", c.Get<Button>("buttonQuery").Text);
                Assert.NotEmpty(c.Get<ListBox>("listBoxLogs").Items);

                // a second start in the same folder while the first holds the log file: a warning, no exception
                Log log = c.Get<Log>("m_log");
                string cwd = Environment.CurrentDirectory;
                // The process-wide current directory is switched so InitLog opens the same file
                // the first start holds, and the finally restores it for other tests.
                Environment.CurrentDirectory = c.WorkDir;
                try { Assert.Contains(ConsoleForm.CloseDialogsWhile(() => c.Call("InitLog")), m => m.Contains("Error opening log file")); }
                finally { Environment.CurrentDirectory = cwd; }
                // the log file closed, a line still reaches the list without an error box
                log.Close_Log_File();
                Assert.Empty(ConsoleForm.CloseDialogsWhile(() => log.Write("after close")));
            }
        }

        [Fact]
        public void AnAccountTypedIntoTheGridsNewRowIsTheOnlyRowOkAdds()
        {
            var table = new WirelessNetworks.DataSetClientInfo().DTUserPassword;
            var d = new AccountManage(ref table);
            var grid = (DataGridView)d.Controls["dataGridViewAccounts"];
            // The edits run once the dialog is shown, while ShowDialog blocks, and the OK click
            // ends that block.
            d.Shown += (s, e) =>
            {
                // as a user: into the new row's cells, type, on to the next cell, type, OK
                grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells["Username"];
                foreach (var (column, text) in new[] { ("Username", "station1"), ("Password", "secret-1") })
                {
                    grid.CurrentCell = grid.CurrentRow.Cells[column];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = text;
                    // Marking the cell dirty lets the typed text be committed when the next cell
                    // becomes current.
                    grid.NotifyCurrentCellDirty(true);
                }
                ((Button)d.Controls["m_okButton"]).PerformClick();
            };
            using (d)
                d.ShowDialog();
            Assert.Equal(new[] { ("station1", "secret-1") }, table.Cast<WirelessNetworks.DataSetClientInfo.DTUserPasswordRow>().Select(r => (r.Username, r.Password)));
        }
    }
}
