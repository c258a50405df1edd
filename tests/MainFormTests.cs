using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using dalteno.Models;
using dalteno.Services;
using Xunit;
using static dalteno.Tests.TestSupport;

namespace dalteno.Tests
{
    /// <summary>
    /// The main window, made as Program.Main makes it and driven through its handlers.
    /// </summary>
    public class MainFormTests
    {
        private const string Queue = "Etiket-PDF";

        /// <summary>
        /// Saves settings with a free port and an empty templates folder, creates the form and its
        /// handle, runs the body on the UI thread, then exits as the tray's "Cikis" does.
        /// </summary>
        private static void WithForm(bool autoStart, Action<MainForm, int, string> body)
        {
            Sta(() =>
            {
                int port = FreePort();
                string folder = TempDir();
                new AppSettings { Port = port, AutoStartService = autoStart, TemplatesFolder = folder }.Save();
                using (var form = new MainForm())
                {
                    Assert.NotEqual(IntPtr.Zero, form.Handle);
                    try { body(form, port, folder); }
                    finally { Call(form, "trayExit_Click", form, EventArgs.Empty); }
                }
            });
        }

        private static void Click(MainForm form, string handler)
        {
            Call(form, handler, form, EventArgs.Empty);
        }

        private static void SaveTemplate(string folder)
        {
            new TemplateStore(folder).Save(new LabelTemplate
            {
                Id = "urun",
                Name = "Urun",
                Elements = { new LabelElement { Type = "text", Width = 40, Height = 8, Text = "{{ad}}" },
                             new LabelElement { Type = "barcode", Y = 10, Width = 40, Height = 12, Value = "{{kod}}" } }
            });
        }

        [Fact]
        public void StartRunsTheServiceOnlyWhenAutoStartIsSet()
        {
            WithForm(true, (form, port, folder) =>
                Assert.Equal(200, Send("GET", "http://127.0.0.1:" + port + "/status").Status));
            WithForm(false, (form, port, folder) =>
                Assert.False(Field<HttpServer>(form, "_server").IsRunning));
        }

        [Fact]
        public void TrayShowsHidesAndExits()
        {
            WithForm(true, (form, port, folder) =>
            {
                Click(form, "trayShow_Click");
                Assert.True(form.Visible);

                form.Close();
                Assert.True(PumpUntil(() => !form.Visible));
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
                Assert.True(Field<HttpServer>(form, "_server").IsRunning);

                Click(form, "trayExit_Click");
                Assert.False(Field<HttpServer>(form, "_server").IsRunning);
                Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => Send("GET", "http://127.0.0.1:" + port + "/status"));
            });
        }

        [Fact]
        public void LockPanelOpensOnlyWithThePassword()
        {
            WithForm(true, (form, port, folder) =>
            {
                Click(form, "trayShow_Click");
                Click(form, "btnShowLogin_Click");
                var password = Field<TextBox>(form, "txtPassword");
                password.Text = "yanlis";
                Click(form, "btnUnlock_Click");
                Assert.Equal("Yanlis sifre!", Field<Label>(form, "lblLockError").Text);
                Assert.False(Field<TabControl>(form, "tabs").Visible);

                password.Text = (string)typeof(MainForm).GetField("UnlockPassword", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Click(form, "btnUnlock_Click");
                Assert.True(Field<TabControl>(form, "tabs").Visible);
                Assert.False(Field<Panel>(form, "pnlLock").Visible);
                Assert.Equal(new Size(940, 620), form.ClientSize);
            });
        }

        [Fact]
        public void ServiceTabRestartsOnASavedPortAndSavesCheckBoxes()
        {
            WithForm(true, (form, port, folder) =>
            {
                Click(form, "btnStop_Click");
                Assert.Equal("Durum: Durduruldu", Field<Label>(form, "lblStatus").Text);
                Assert.Equal("Adres: -", Field<Label>(form, "lblUrl").Text);

                int other = FreePort();
                Field<NumericUpDown>(form, "numPort").Value = other;
                Click(form, "btnStart_Click");
                Assert.Equal("Durum: Calisiyor", Field<Label>(form, "lblStatus").Text);
                Assert.Equal("Adres: http://localhost:" + other + "/", Field<Label>(form, "lblUrl").Text);
                Assert.Contains(other.ToString(), Field<NotifyIcon>(form, "notifyIcon").Text);
                Assert.Equal(other, AppSettings.Load().Port);
                Assert.Equal(200, Send("GET", "http://127.0.0.1:" + other + "/status").Status);

                Field<CheckBox>(form, "chkStartMin").Checked = true;
                Assert.True(AppSettings.Load().StartMinimized);
            });
        }

        [Fact]
        public void PrintersTabSavesTheChosenDefault()
        {
            WithForm(false, (form, port, folder) =>
            {
                Click(form, "btnRefreshPrinters_Click");
                Field<ListBox>(form, "lstPrinters").SelectedItem = Queue;
                Click(form, "btnSetDefault_Click");

                Assert.Equal(Queue, AppSettings.Load().DefaultPrinter);
                Assert.Equal("Varsayilan yazici: " + Queue, Field<Label>(form, "lblDefaultPrinter").Text);
            });
        }

        [Fact]
        public void TemplatesTabFollowsTheServerAndDeletesAfterConfirmation()
        {
            WithForm(true, (form, port, folder) =>
            {
                var list = Field<ListBox>(form, "lstTemplates");
                Send("POST", "http://127.0.0.1:" + port + "/templates", @"{""id"":""web"",""name"":""Web Sablon""}");
                Assert.True(PumpUntil(() => list.Items.Count == 1));
                Assert.Equal("Web Sablon", list.Items[0]);
                Assert.NotNull(Field<PictureBox>(form, "picTemplatePreview").Image);

                AnswerNextDialog(DialogResult.Yes);
                Click(form, "btnDeleteTemplate_Click");
                Assert.False(File.Exists(Path.Combine(folder, "web.json")));
                Assert.Empty(list.Items);
            });
        }

        [Fact]
        public void TestPrintTabFillsSampleDataPreviewsAndPrints()
        {
            WithForm(false, (form, port, folder) =>
            {
                SaveTemplate(folder);
                Click(form, "btnRefreshPrinters_Click");
                Click(form, "btnRefreshTemplates_Click");
                var data = Field<TextBox>(form, "txtTestData");
                Assert.Contains("\"ad\": \"ad\"", data.Text);
                Assert.Contains("\"kod\": \"123456789012\"", data.Text);

                var preview = Field<PictureBox>(form, "picTestPreview");
                Click(form, "btnPreview_Click");
                Assert.NotNull(preview.Image);

                preview.Image = null;
                data.Text = "{ bozuk";
                AnswerNextDialog(DialogResult.OK);
                Click(form, "btnPreview_Click");
                Assert.Null(preview.Image);

                data.Text = "{\"ad\":\"Elma\",\"kod\":\"42\"}";
                Field<NumericUpDown>(form, "numCopies").Value = 2;
                Click(form, "btnPrint_Click");
                var log = Field<TextBox>(form, "txtLog");
                Assert.True(PumpUntil(() => log.Text.Contains("Test baski: 'Urun' x2 -> " + Queue)), log.Text);
            });
        }

        [Fact]
        public void LogTabStampsMessagesAndClears()
        {
            WithForm(false, (form, port, folder) =>
            {
                var log = Field<TextBox>(form, "txtLog");
                Click(form, "btnRefreshTemplates_Click");
                Assert.Matches(@"^\[\d\d:\d\d:\d\d\] Sablonlar yenilendi\.", log.Text);

                Click(form, "btnClearLog_Click");
                Assert.Equal("", log.Text);
            });
        }
    }
}
