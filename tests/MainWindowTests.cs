using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace AlleNor.Tests
{
    public class MainWindowTests
    {
        const string Dci = "DCI-FEATURE-A-00000000000000000 2020-01-01 2099-12-31 SIG1";
        const string Host = "1234567890-FEATURE-B-200101-991231-SIG2";
        // A blank line, a comment and a line already listed are skipped.
        const string Added = "\r\n# comment\r\n" + Host + "\r\n1234567890-NEW\n\n";

        [Fact]
        public void StartShowsTheDonglesHostIdAndLicencesOrWhyThereAreNone()
        {
            Ui.PlugDongle("1234567890", Dci + "\r\n\r\n" + Host + "\r\n");
            Ui.Run(window =>
            {
                Assert.Equal("499602D2", Ui.Get<TextBox>(window, "HostIDText").Text);
                Assert.Equal(new[] { Dci, Host }, Ui.Rows(window));
            });

            Environment.SetEnvironmentVariable("DONGLE_DIR", null);
            Ui.Run(window =>
            {
                Assert.Equal("No USB dongle found.", Ui.Get<TextBox>(window, "HostIDText").Text);
                Assert.Empty(Ui.Rows(window));
                Assert.Equal("Error: No USB dongle found.", Ui.Box(DialogResult.OK, () => Ui.Click(window, "UploadButton_Click")));
            });
        }

        [Fact]
        public void RefreshReadsTheDongleAgainAndDropsEdits()
        {
            string dongle = Ui.PlugDongle("1234567890", Dci);
            Ui.Run(window =>
            {
                Ui.Call(window, "LicenseTable_DragDrop", null, Drop(DataFormats.Text, "1234567890-EDIT"));
                File.WriteAllText(Path.Combine(dongle, "memory"), Host);
                Ui.Click(window, "RefreshButton_Click");
                Assert.Equal(new[] { Host }, Ui.Rows(window));
            });
        }

        [Fact]
        public void LoadAppendsTheChosenFilesNewLines()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Added);
            Ui.PlugDongle("1234567890", Host);
            Ui.Run(window =>
            {
                Ui.Answer(dialog =>
                {
                    dialog.Controls.OfType<ComboBox>().ElementAt(1).Text = file;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }, () => Ui.Click(window, "LoadButton_Click"));
                Assert.Equal(new[] { Host, "1234567890-NEW" }, Ui.Rows(window));
            });
        }

        [Fact]
        public void PasteAppendsTheClipboardsNewLines()
        {
            Ui.PlugDongle("1234567890", Host);
            Ui.Run(window =>
            {
                Clipboard.SetText(Added);
                Ui.Call(window, "MainWindow_KeyUp", null, new KeyEventArgs(Keys.Insert | Keys.Control));
                Assert.Equal(new[] { Host, "1234567890-NEW" }, Ui.Rows(window));
            });
        }

        [Fact]
        public void DropAppendsTheNewLinesOfTextAndFiles()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "DCI-DROPPED\n" + Added);
            Ui.PlugDongle("1234567890", Host);
            Ui.Run(window =>
            {
                Ui.Call(window, "LicenseTable_DragDrop", null, Drop(DataFormats.Text, Added));
                Ui.Call(window, "LicenseTable_DragDrop", null, Drop(DataFormats.FileDrop, new[] { file }));
                Assert.Equal(new[] { Host, "1234567890-NEW", "DCI-DROPPED" }, Ui.Rows(window));
            });
        }

        [Fact]
        public void DraggingARowMovesItInTheTableAndInTheUpload()
        {
            string dongle = Ui.PlugDongle("1234567890", "1234567890-A\nDCI-B\n1234567890-C\n");
            Ui.Run(window =>
            {
                var table = Ui.Get<DataGridView>(window, "LicenseTable");
                var from = table.GetCellDisplayRectangle(1, 0, false);
                var to = table.PointToScreen(Center(table.GetCellDisplayRectangle(1, 2, false)));
                Ui.Call(window, "LicenseTable_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, from.X + 5, from.Y + 5, 0));
                Ui.Call(window, "LicenseTable_DragDrop", null, new DragEventArgs(new DataObject(table.Rows[0]), 1, to.X, to.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new[] { "DCI-B", "1234567890-C", "1234567890-A" }, Ui.Rows(window));

                Ui.Box(DialogResult.OK, () => Ui.Click(window, "UploadButton_Click"));
                Assert.Equal("DCI-B\n1234567890-C\n1234567890-A\n", File.ReadAllText(Path.Combine(dongle, "memory")));
            });
        }

        [Fact]
        public void DeleteRemovesTheRowOnlyWhenConfirmed()
        {
            Ui.PlugDongle("1234567890", Dci + "\n" + Host);
            Ui.Run(window =>
            {
                var xButton = new DataGridViewCellEventArgs(0, 0);
                Assert.StartsWith("Delete the license?", Ui.Box(DialogResult.No, () => Ui.Call(window, "LicenseTable_CellContentClick", null, xButton)));
                Assert.Equal(new[] { Dci, Host }, Ui.Rows(window));
                Ui.Box(DialogResult.Yes, () => Ui.Call(window, "LicenseTable_CellContentClick", null, xButton));
                Assert.Equal(new[] { Host }, Ui.Rows(window));
            });
        }

        [Fact]
        public void UploadWritesLinesOfThisDongleAndRefusesForeignOnes()
        {
            string memory = Path.Combine(Ui.PlugDongle("1234567890", ""), "memory");
            Ui.Run(window =>
            {
                Ui.Call(window, "LicenseTable_DragDrop", null, Drop(DataFormats.Text, Dci + "\n9999999999-FOREIGN\n" + Host));
                Assert.Equal("Error: License does not match dongle.", Ui.Box(DialogResult.OK, () => Ui.Click(window, "UploadButton_Click")));
                Assert.Equal("", File.ReadAllText(memory));

                Ui.Box(DialogResult.Yes, () => Ui.Call(window, "LicenseTable_CellContentClick", null, new DataGridViewCellEventArgs(0, 1)));
                Assert.Equal("Success: License uploaded to the USB dongle.", Ui.Box(DialogResult.OK, () => Ui.Click(window, "UploadButton_Click")));
                Ui.Click(window, "RefreshButton_Click");
                Assert.Equal(new[] { Dci, Host }, Ui.Rows(window));
            });
        }

        [Fact]
        public void RenewPostsTheFirstHostLicenceAndKeepsTheTableWhenRefused()
        {
            Ui.PlugDongle("1234567890", Dci + "\n" + Host);
            var server = new HttpListener();
            string url = "http://127.0.0.1:" + FreePort() + "/portal/v1/get/";
            server.Prefixes.Add(url);
            server.Start();
            var request = Task.Run(() =>
            {
                var context = server.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = 403;
                context.Response.Close();
                return body;
            });
            var settings = (ApplicationSettingsBase)typeof(MainWindow).Assembly.GetType("AlleNor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["LicenseServerUrl"] = url;
            try
            {
                Ui.Run(window =>
                {
                    Assert.Equal("Error: No license(s) renewed from license server.", Ui.Box(DialogResult.OK, () => Ui.Click(window, "RenewButton_Click")));
                    Assert.Equal(new[] { Dci, Host }, Ui.Rows(window));
                });
                Assert.True(request.Wait(5000), "no request reached the server");
                Assert.Equal("old_lic=" + Host, request.Result);
            }
            finally
            {
                settings.Reload();
                server.Close();
            }
        }

        [Fact]
        public void ReloadMarksExpiredLicencesOnly()
        {
            Ui.PlugDongle("1234567890", string.Join("\n",
                "DCI-FEATURE-A-00000000000000000 2020-01-01 2021-01-01 SIG1",
                "1234567890-FEATURE-B-200101-210101-SIG2",
                Dci, Host));
            Ui.Run(window =>
            {
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents(); // the table paints, then reloads
                    System.Threading.Thread.Sleep(20);
                }
                Ui.Click(window, "RefreshButton_Click");
                var rows = Ui.Get<DataGridView>(window, "LicenseTable").Rows.Cast<DataGridViewRow>();
                Assert.Equal(new[] { true, true, false, false }, rows.Select(r => r.DefaultCellStyle.ForeColor == System.Drawing.Color.Red));
            });
        }

        static DragEventArgs Drop(string format, object data)
        {
            return new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
        }

        static System.Drawing.Point Center(System.Drawing.Rectangle cell)
        {
            return new System.Drawing.Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
        }

        static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
