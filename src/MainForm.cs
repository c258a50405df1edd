/*
 * Runs a local HTTP label-printing service behind a tray icon, and gives a locked window for
 * managing printers, label templates, test prints and the log. The constructor builds the controls
 * first, then loads AppSettings and hands the same settings and TemplateStore to HttpServer, whose
 * Log and TemplatesChanged events come back through handlers that move work onto the UI thread.
 * SetVisibleCore keeps the window hidden, but it still forces the handle to exist, so
 * OnHandleCreated can auto-start the service. A password panel covers the tabs until TryUnlock
 * succeeds. Closing from the window only minimizes to the tray, and just the tray Exit item stops
 * the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using dalteno.Editor;
using dalteno.Models;
using dalteno.Services;

namespace dalteno
{
    public class MainForm : Form
    {
        /// <summary>
        /// Persisted through Save() after each UI change, and the same instance is passed to
        /// HttpServer.
        /// </summary>
        private readonly AppSettings _settings;
        /// <summary>
        /// Shared with HttpServer and with every DesignerForm this form opens.
        /// </summary>
        private readonly TemplateStore _store;
        private readonly HttpServer _server;

        /// <summary>
        /// Set only by the tray Exit item, so FormClosing can tell a real exit from the window's
        /// close button.
        /// </summary>
        private bool _reallyExit;
        /// <summary>
        /// Makes the tray balloon appear only on the first minimize of each run.
        /// </summary>
        private bool _trayHintShown;
        /// <summary>
        /// True while MainForm_Load copies saved values into the checkboxes, so settings_Changed
        /// does not save them straight back.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Starts false and is set true only by trayShow_Click, so the Show issued at startup and
        /// the Hide in Load leave the window invisible.
        /// </summary>
        private bool _allowVisible;           // false iken form hicbir zaman gorunmeyi kabul etmez
        /// <summary>
        /// The handle can be created more than once (changing ShowInTaskbar in TryUnlock recreates
        /// it), so this flag keeps auto-start to the first creation.
        /// </summary>
        private bool _serviceBootstrapped;    // servis yalnizca pencere HWND olusunca baslar

        /// <summary>
        /// Compared with the password box using ordinal, case-sensitive string equality.
        /// </summary>
        private const string UnlockPassword = "<unlock-password>";

        public MainForm()
        {
            // UI ONCE olusturulsun (yapim sirasinda SetVisibleCore kosa da gorunmezlik override'i devrede olsun).
            InitializeComponent();

            // Must be assigned before the handle exists, because OnHandleCreated reads
            // AutoStartService from it.
            _settings = AppSettings.Load();
            _store = new TemplateStore(_settings.ResolvedTemplatesFolder);
            _server = new HttpServer(_settings, _store);
            // Both handlers marshal to the UI thread themselves, so the server may raise these
            // events from any thread.
            _server.Log += OnServerLog;
            _server.TemplatesChanged += OnTemplatesChanged;
        }

        /// <summary>
        /// Posts the refresh to the UI thread. The empty catch absorbs a BeginInvoke that fails
        /// because the handle is gone or not yet created.
        /// </summary>
        private void OnTemplatesChanged()
        {
            if (IsDisposed) return;
            try
            {
                BeginInvoke((Action)(() =>
                {
                    // Captured before refreshing, because RefreshTemplates always jumps back to
                    // the first list entry.
                    string selectedId = GetSelectedTemplate()?.Id;
                    RefreshTemplates();
                    if (selectedId != null) SelectTemplateInList(selectedId);
                }));
            }
            catch { }
        }

        // ---------- Olaylar ----------

        private void MainForm_Load(object sender, EventArgs e)
        {
            // EM_SETCUEBANNER with wParam zero puts a grey placeholder in the empty password box
            // that disappears when the box has focus.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) SendMessage(txtPassword.Handle, EM_SETCUEBANNER, IntPtr.Zero, "Sifre");
            _loading = true;
            // Clamps the saved port into numPort's 1..65535 range, since an out-of-range Value
            // would throw. For example, a saved 70000 becomes 65535 and a saved 0 becomes 1.
            numPort.Value = Math.Min(numPort.Maximum, Math.Max(numPort.Minimum, _settings.Port));
            chkAutoStart.Checked = _settings.AutoStartService;
            chkStartMin.Checked = _settings.StartMinimized;
            _loading = false;

            // Lists and status labels are filled even though the window stays hidden, so they are
            // ready when it is shown.
            RefreshPrinters();
            RefreshTemplates();
            UpdateServiceUi();
            UpdateLockServiceStatus();

            // Gorunmeyi engelle.
            Hide();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Handle ilk olustugu an (Visible ayarlanmadan once) servisi baslat.
            if (!_serviceBootstrapped)
            {
                _serviceBootstrapped = true;
                if (_settings.AutoStartService)
                {
                    // A failed auto-start is only logged. No message box is shown because the
                    // window is not visible at this point.
                    try { _server.Start(); }
                    catch (Exception ex) { AppendLog("Servis baslatilamadi: " + ex.Message); }
                    UpdateLockServiceStatus();
                }
            }
        }

        /// <summary>
        /// Overriding here catches every path that could make the form visible. Example:
        /// Application.Run calls Show, which calls SetVisibleCore(true). That value is turned into
        /// false, the handle is created anyway, and so OnHandleCreated and BeginInvoke still work.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!_allowVisible)
            {
                value = false;
                if (!IsHandleCreated) CreateHandle();
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Win32 edit-control message that sets a cue (placeholder) text; sent through the Unicode
        /// SendMessage declared below.
        /// </summary>
        private const int EM_SETCUEBANNER = 0x1501;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        private void btnUnlock_Click(object sender, EventArgs e)
        {
            TryUnlock();
        }

        /// <summary>
        /// Reveals the password controls, which are hidden at design time, and hides the gear
        /// button that opened them.
        /// </summary>
        private void btnShowLogin_Click(object sender, EventArgs e)
        {
            txtPassword.Visible = true;
            btnUnlock.Visible = true;
            lblLockError.Visible = true;
            btnShowLogin.Visible = false;
            txtPassword.Focus();
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                TryUnlock();
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// On a match, hides the lock panel, shows the tabs, grows the window from its 340x200 lock
        /// size to 940x620 with a 780x560 minimum, and gives it a taskbar button. On a mismatch,
        /// shows an error and selects the typed text so it can be retyped at once.
        /// </summary>
        private void TryUnlock()
        {
            if (txtPassword.Text == UnlockPassword)
            {
                pnlLock.Visible = false;
                tabs.Visible = true;
                ClientSize = new Size(940, 620);
                MinimumSize = new Size(780, 560);
                CenterToScreen();
                ShowInTaskbar = true;
            }
            else
            {
                lblLockError.Text = "Yanlis sifre!";
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
        }

        /// <summary>
        /// Mirrors the server state onto the lock panel label, which replaces the design-time text.
        /// </summary>
        private void UpdateLockServiceStatus()
        {
            if (lblServiceStatus == null) return;
            if (_server != null && _server.IsRunning)
            {
                lblServiceStatus.Text = "● Servis Aktif";
                lblServiceStatus.ForeColor = Color.Green;
            }
            else
            {
                lblServiceStatus.Text = "○ Servis Durduruldu";
                lblServiceStatus.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Saves the port here, whereas StartService only copies it into settings without saving.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            _settings.Port = (int)numPort.Value;
            _settings.Save();
            StartService();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            StopService();
        }

        private void StartService()
        {
            // Returns early when the server is already running, so Start is never called twice.
            if (_server.IsRunning) return;
            try
            {
                _settings.Port = (int)numPort.Value;
                _server.Start();
            }
            catch (Exception ex)
            {
                AppendLog("Servis baslatilamadi: " + ex.Message);
                MessageBox.Show(this, "Servis baslatilamadi:\r\n" + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs whether Start succeeded or threw, so buttons and labels always match IsRunning.
            UpdateServiceUi();
        }

        private void StopService()
        {
            try { _server.Stop(); }
            catch (Exception ex) { AppendLog("Durdurma hatasi: " + ex.Message); }
            UpdateServiceUi();
        }

        /// <summary>
        /// Single place that keeps the status labels, URL, tray tooltip and button/port enablement
        /// in line with IsRunning. The port box is locked while running so the shown address stays
        /// correct.
        /// </summary>
        private void UpdateServiceUi()
        {
            bool running = _server.IsRunning;
            lblStatus.Text = running ? "Durum: Calisiyor" : "Durum: Durduruldu";
            lblStatus.ForeColor = running ? Color.Green : Color.Firebrick;
            lblUrl.Text = running ? string.Format("Adres: http://localhost:{0}/", _server.Port) : "Adres: -";
            btnStart.Enabled = !running;
            btnStop.Enabled = running;
            numPort.Enabled = !running;
            notifyIcon.Text = running
                ? string.Format("Etiket Yazici Servisi (calisiyor: {0})", _server.Port)
                : "Etiket Yazici Servisi (durduruldu)";
            UpdateLockServiceStatus();
        }

        /// <summary>
        /// Wired to both checkboxes, and writes both values on every change.
        /// </summary>
        private void settings_Changed(object sender, EventArgs e)
        {
            if (_loading) return;
            _settings.AutoStartService = chkAutoStart.Checked;
            _settings.StartMinimized = chkStartMin.Checked;
            _settings.Save();
        }

        private void OnServerLog(string message)
        {
            AppendLog(message);
        }

        /// <summary>
        /// Calls from other threads (server log, background print) re-post this same method to the
        /// UI thread. Each line gets a local time stamp, e.g. "[14:05:09] message".
        /// </summary>
        private void AppendLog(string message)
        {
            if (txtLog.InvokeRequired)
            {
                txtLog.BeginInvoke((Action)(() => AppendLog(message)));
                return;
            }
            txtLog.AppendText(string.Format("[{0:HH:mm:ss}] {1}\r\n", DateTime.Now, message));
        }

        // ---------- Yazicilar ----------

        private void RefreshPrinters()
        {
            var printers = PrinterService.GetPrinters();
            // A saved default printer takes priority; the system default is used only when nothing
            // is saved.
            string defaultPrinter = string.IsNullOrWhiteSpace(_settings.DefaultPrinter)
                ? PrinterService.GetDefaultPrinter()
                : _settings.DefaultPrinter;

            lstPrinters.BeginUpdate();
            lstPrinters.Items.Clear();
            foreach (string p in printers) lstPrinters.Items.Add(p);
            lstPrinters.EndUpdate();

            cmbTestPrinter.BeginUpdate();
            cmbTestPrinter.Items.Clear();
            foreach (string p in printers) cmbTestPrinter.Items.Add(p);
            cmbTestPrinter.EndUpdate();

            lblDefaultPrinter.Text = "Varsayilan yazici: " + (string.IsNullOrEmpty(defaultPrinter) ? "-" : defaultPrinter);

            // Selects the default only if it is installed. A saved printer that has disappeared
            // still shows in the label, but neither list gets a selection.
            if (!string.IsNullOrEmpty(defaultPrinter))
            {
                if (lstPrinters.Items.Contains(defaultPrinter)) lstPrinters.SelectedItem = defaultPrinter;
                if (cmbTestPrinter.Items.Contains(defaultPrinter)) cmbTestPrinter.SelectedItem = defaultPrinter;
            }
        }

        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            if (lstPrinters.SelectedItem == null) return;
            _settings.DefaultPrinter = lstPrinters.SelectedItem.ToString();
            _settings.Save();
            lblDefaultPrinter.Text = "Varsayilan yazici: " + _settings.DefaultPrinter;
            if (cmbTestPrinter.Items.Contains(_settings.DefaultPrinter))
                cmbTestPrinter.SelectedItem = _settings.DefaultPrinter;
            AppendLog("Varsayilan yazici ayarlandi: " + _settings.DefaultPrinter);
        }

        private void btnRefreshPrinters_Click(object sender, EventArgs e)
        {
            RefreshPrinters();
        }

        // ---------- Sablonlar ----------

        private List<LabelTemplate> _templatesCache = new List<LabelTemplate>();

        /// <summary>
        /// _templatesCache, lstTemplates and cmbTestTemplate are filled in the same order. Every
        /// getter here maps a SelectedIndex straight to a cache entry, so that order must stay the
        /// same.
        /// </summary>
        private void RefreshTemplates()
        {
            _templatesCache = _store.List();
            lstTemplates.BeginUpdate();
            lstTemplates.Items.Clear();
            foreach (var t in _templatesCache) lstTemplates.Items.Add(t.DisplayName);
            lstTemplates.EndUpdate();

            // The earlier choice is restored by display name. If two templates share a name, the
            // first one is selected.
            object previouslySelected = cmbTestTemplate.SelectedItem;
            cmbTestTemplate.BeginUpdate();
            cmbTestTemplate.Items.Clear();
            foreach (var t in _templatesCache) cmbTestTemplate.Items.Add(t.DisplayName);
            cmbTestTemplate.EndUpdate();
            if (cmbTestTemplate.Items.Count > 0)
            {
                if (previouslySelected != null && cmbTestTemplate.Items.Contains(previouslySelected))
                    cmbTestTemplate.SelectedItem = previouslySelected;
                else
                    cmbTestTemplate.SelectedIndex = 0;
            }

            // Always selects the first entry, which triggers a preview. Callers that want a
            // different selection call SelectTemplateInList afterwards.
            if (lstTemplates.Items.Count > 0) lstTemplates.SelectedIndex = 0;
        }

        /// <summary>
        /// Renders the chosen template with generated sample data. Failures are only logged so that
        /// browsing the list never shows a popup.
        /// </summary>
        private void lstTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = lstTemplates.SelectedIndex;
            if (index < 0 || index >= _templatesCache.Count) return;

            var tpl = _templatesCache[index];
            try
            {
                var sample = BuildSampleData(tpl);
                SetPreview(picTemplatePreview, LabelRenderer.Render(tpl, sample));
            }
            catch (Exception ex)
            {
                AppendLog("Onizleme hatasi: " + ex.Message);
            }
        }

        private void btnRefreshTemplates_Click(object sender, EventArgs e)
        {
            RefreshTemplates();
            AppendLog("Sablonlar yenilendi.");
        }

        private void btnOpenFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates the folder if needed so Explorer has something to open; does nothing if
                // it already exists.
                Directory.CreateDirectory(_store.Folder);
                System.Diagnostics.Process.Start("explorer.exe", _store.Folder);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private LabelTemplate GetSelectedTemplate()
        {
            int index = lstTemplates.SelectedIndex;
            if (index < 0 || index >= _templatesCache.Count) return null;
            return _templatesCache[index];
        }

        private void btnNewTemplate_Click(object sender, EventArgs e)
        {
            OpenDesigner(null);
        }

        private void btnEditTemplate_Click(object sender, EventArgs e)
        {
            var tpl = GetSelectedTemplate();
            if (tpl == null)
            {
                MessageBox.Show(this, "Once bir sablon secin.");
                return;
            }
            OpenDesigner(tpl);
        }

        private void btnDeleteTemplate_Click(object sender, EventArgs e)
        {
            var tpl = GetSelectedTemplate();
            if (tpl == null)
            {
                MessageBox.Show(this, "Once bir sablon secin.");
                return;
            }

            if (MessageBox.Show(this, "'" + tpl.DisplayName + "' silinsin mi?", "Sablon Sil",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            try
            {
                _store.Delete(tpl.Id);
                AppendLog("Sablon silindi: " + tpl.Id);
                RefreshTemplates();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A null template opens the designer for a new template. After a save, the list is
        /// reloaded and the saved id is reselected, falling back to the edited template's id.
        /// Example: editing "A" where SavedTemplateId is null reselects "A".
        /// </summary>
        private void OpenDesigner(LabelTemplate template)
        {
            string previousId = template == null ? null : template.Id;
            using (var designer = new DesignerForm(_store, template))
            {
                designer.ShowDialog(this);
                if (designer.Saved)
                {
                    RefreshTemplates();
                    SelectTemplateInList(designer.SavedTemplateId ?? previousId);
                    AppendLog("Sablon kaydedildi: " + (designer.SavedTemplateId ?? previousId));
                }
            }
        }

        /// <summary>
        /// Matches ids ignoring case and selects only the first match; an unknown id leaves the
        /// selection unchanged.
        /// </summary>
        private void SelectTemplateInList(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            for (int i = 0; i < _templatesCache.Count; i++)
            {
                if (string.Equals(_templatesCache[i].Id, id, StringComparison.OrdinalIgnoreCase))
                {
                    lstTemplates.SelectedIndex = i;
                    break;
                }
            }
        }

        // ---------- Test baskisi ----------

        private void cmbTestTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Replaces the JSON box with indented sample data each time the template changes,
            // which discards any edits.
            var tpl = GetSelectedTestTemplate();
            if (tpl == null) return;
            var sample = BuildSampleData(tpl);
            txtTestData.Text = sample.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        private LabelTemplate GetSelectedTestTemplate()
        {
            int index = cmbTestTemplate.SelectedIndex;
            if (index < 0 || index >= _templatesCache.Count) return null;
            return _templatesCache[index];
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            var tpl = GetSelectedTestTemplate();
            if (tpl == null)
            {
                MessageBox.Show(this, "Once bir sablon secin.");
                return;
            }

            var data = ParseDataOrWarn();
            if (data == null) return;

            try
            {
                SetPreview(picTestPreview, LabelRenderer.Render(tpl, data));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Onizleme hatasi:\r\n" + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Control values are read on the UI thread before any background work. The button stays
        /// disabled until the finally block runs, which blocks overlapping prints.
        /// </summary>
        private async void btnPrint_Click(object sender, EventArgs e)
        {
            var tpl = GetSelectedTestTemplate();
            if (tpl == null)
            {
                MessageBox.Show(this, "Once bir sablon secin.");
                return;
            }

            var data = ParseDataOrWarn();
            if (data == null) return;

            // With no printer selected, the saved default is used, which may be empty; the log
            // then shows "(varsayilan)".
            string printer = cmbTestPrinter.SelectedItem == null
                ? _settings.DefaultPrinter
                : cmbTestPrinter.SelectedItem.ToString();
            int copies = (int)numCopies.Value;
            bool preview = chkPrintPreview.Checked;
            var items = new List<Newtonsoft.Json.Linq.JObject> { data };

            btnPrint.Enabled = false;
            try
            {
                if (preview)
                {
                    // The preview path runs synchronously on the UI thread.
                    int drawn = PrinterService.Print(tpl, items, printer, copies, true, AppendLog);
                    AppendLog(string.Format("Onizleme acildi: '{0}' x{1}", tpl.DisplayName, drawn));
                }
                else
                {
                    // Real printing runs on a worker thread. AppendLog can be passed as the
                    // callback because it marshals itself back to the UI thread.
                    int drawn = await Task.Run(() => PrinterService.Print(tpl, items, printer, copies, false, AppendLog));
                    AppendLog(string.Format("Test baski: '{0}' x{1} -> {2}", tpl.DisplayName, drawn,
                        string.IsNullOrWhiteSpace(printer) ? "(varsayilan)" : printer));
                }
            }
            catch (Exception ex)
            {
                AppendLog("Baski hatasi: " + ex.Message);
                MessageBox.Show(this, "Baski hatasi:\r\n" + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnPrint.Enabled = true;
            }
        }

        /// <summary>
        /// Empty text gives an empty object, not null. Invalid JSON, including a top-level array
        /// such as "[1]", shows a warning and returns null, which callers treat as "abort".
        /// </summary>
        private Newtonsoft.Json.Linq.JObject ParseDataOrWarn()
        {
            string json = txtTestData.Text.Trim();
            if (string.IsNullOrEmpty(json)) return new Newtonsoft.Json.Linq.JObject();
            try
            {
                return Newtonsoft.Json.Linq.JObject.Parse(json);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "JSON verisi gecersiz:\r\n" + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            txtLog.Clear();
        }

        // ---------- Tepsi / simge durumu ----------

        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) MinimizeToTray();
        }

        /// <summary>
        /// Clears _allowVisible before hiding, so a Show that follows the Resize cannot bring the
        /// window back.
        /// </summary>
        private void MinimizeToTray()
        {
            _allowVisible = false;  // Resize event'i ardindan Show() tetiklerse engelle
            Hide();
            if (!_trayHintShown)
            {
                notifyIcon.BalloonTipTitle = "Etiket Yazici Servisi";
                notifyIcon.BalloonTipText = "Uygulama tepside calismaya devam ediyor.";
                // The balloon timeout is in milliseconds.
                notifyIcon.ShowBalloonTip(2000);
                _trayHintShown = true;
            }
        }

        /// <summary>
        /// The flag must be set before base.Show, or SetVisibleCore would force the form hidden
        /// again. Setting WindowState to Normal undoes the minimize that sent the form to the tray.
        /// </summary>
        private void trayShow_Click(object sender, EventArgs e)
        {
            _allowVisible = true;   // gorunmeyi yeniden ac
            base.Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void trayExit_Click(object sender, EventArgs e)
        {
            _reallyExit = true;
            Close();
        }

        /// <summary>
        /// A close from the window's own button is cancelled and becomes a minimize, which goes
        /// through MainForm_Resize into MinimizeToTray. Tray Exit and non-user reasons stop the
        /// service and hide the tray icon.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && !_reallyExit)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                return;
            }

            StopService();
            notifyIcon.Visible = false;
        }

        // ---------- Ortak araclar ----------

        private static Newtonsoft.Json.Linq.JObject BuildSampleData(LabelTemplate tpl)
        {
            return SampleData.For(tpl);
        }

        /// <summary>
        /// The old image is disposed only after the new one is assigned, so the PictureBox never
        /// holds a disposed image.
        /// </summary>
        private static void SetPreview(PictureBox box, Image image)
        {
            var old = box.Image;
            box.Image = image;
            if (old != null) old.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns trayMenu and notifyIcon, so they are released here.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #region Designer

        private IContainer components;
        private TabControl tabs;
        private TabPage tabService, tabPrinters, tabTemplates, tabTest, tabLog;
        private FlowLayoutPanel flowService;
        private Label lblStatus;
        private FlowLayoutPanel pnlPortRow;
        private Label lblPortCaption;
        private NumericUpDown numPort;
        private Button btnStart, btnStop;
        private Label lblUrl;
        private CheckBox chkAutoStart, chkStartMin;
        private Label lblApiHelp;

        private TableLayoutPanel tlPrinters;
        private Label lblDefaultPrinter;
        private ListBox lstPrinters;
        private FlowLayoutPanel pnlPrinterButtons;
        private Button btnSetDefault, btnRefreshPrinters;

        private TableLayoutPanel tlTemplates;
        private TableLayoutPanel tlTemplateLeft;
        private ListBox lstTemplates;
        private FlowLayoutPanel pnlTemplateButtons;
        private Button btnNewTemplate, btnEditTemplate, btnDeleteTemplate, btnRefreshTemplates, btnOpenFolder;
        private PictureBox picTemplatePreview;

        private TableLayoutPanel tlTest;
        private TableLayoutPanel tlTestLeft;
        private Label lblTestTpl;
        private ComboBox cmbTestTemplate;
        private Label lblTestPrinter;
        private ComboBox cmbTestPrinter;
        private FlowLayoutPanel pnlCopiesRow;
        private Label lblTestCopies;
        private NumericUpDown numCopies;
        private CheckBox chkPrintPreview;
        private Label lblTestData;
        private TextBox txtTestData;
        private FlowLayoutPanel pnlTestButtons;
        private Button btnPreview, btnPrint;
        private PictureBox picTestPreview;

        private TableLayoutPanel tlLog;
        private TextBox txtLog;
        private FlowLayoutPanel pnlLogButtons;
        private Button btnClearLog;

        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem trayShow, trayExit;

        private NotifyIcon notifyIcon;

        /// <summary>
        /// Lock-screen controls. The panel and the tabs both fill the form; the tabs start hidden,
        /// so only this panel shows until unlocking.
        /// </summary>
        private Panel pnlLock;
        private Label lblLockIcon;
        private Label lblLockTitle;
        private TextBox txtPassword;
        private Button btnUnlock;
        private Button btnShowLogin;
        private Label lblLockError;
        private Label lblServiceStatus;
        /// <summary>
        /// Builds the five tabs and the lock panel. numPort's default of 9123 and
        /// lblServiceStatus's initial text are overwritten later by MainForm_Load and
        /// UpdateLockServiceStatus. Both Icon constructions read app.ico from the application base
        /// directory.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabService = new System.Windows.Forms.TabPage();
            this.tabPrinters = new System.Windows.Forms.TabPage();
            this.tabTemplates = new System.Windows.Forms.TabPage();
            this.tabTest = new System.Windows.Forms.TabPage();
            this.tabLog = new System.Windows.Forms.TabPage();

            // ---------- Servis ----------
            this.flowService = new System.Windows.Forms.FlowLayoutPanel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.pnlPortRow = new System.Windows.Forms.FlowLayoutPanel();
            this.lblPortCaption = new System.Windows.Forms.Label();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblUrl = new System.Windows.Forms.Label();
            this.chkAutoStart = new System.Windows.Forms.CheckBox();
            this.chkStartMin = new System.Windows.Forms.CheckBox();
            this.lblApiHelp = new System.Windows.Forms.Label();
            this.tlPrinters = new System.Windows.Forms.TableLayoutPanel();
            this.lblDefaultPrinter = new System.Windows.Forms.Label();
            this.lstPrinters = new System.Windows.Forms.ListBox();
            this.pnlPrinterButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.btnRefreshPrinters = new System.Windows.Forms.Button();
            this.tlTemplates = new System.Windows.Forms.TableLayoutPanel();
            this.tlTemplateLeft = new System.Windows.Forms.TableLayoutPanel();
            this.lstTemplates = new System.Windows.Forms.ListBox();
            this.pnlTemplateButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnNewTemplate = new System.Windows.Forms.Button();
            this.btnEditTemplate = new System.Windows.Forms.Button();
            this.btnDeleteTemplate = new System.Windows.Forms.Button();
            this.btnRefreshTemplates = new System.Windows.Forms.Button();
            this.btnOpenFolder = new System.Windows.Forms.Button();
            this.picTemplatePreview = new System.Windows.Forms.PictureBox();
            this.tlTest = new System.Windows.Forms.TableLayoutPanel();
            this.tlTestLeft = new System.Windows.Forms.TableLayoutPanel();
            this.lblTestTpl = new System.Windows.Forms.Label();
            this.cmbTestTemplate = new System.Windows.Forms.ComboBox();
            this.lblTestPrinter = new System.Windows.Forms.Label();
            this.cmbTestPrinter = new System.Windows.Forms.ComboBox();
            this.pnlCopiesRow = new System.Windows.Forms.FlowLayoutPanel();
            this.lblTestCopies = new System.Windows.Forms.Label();
            this.numCopies = new System.Windows.Forms.NumericUpDown();
            this.chkPrintPreview = new System.Windows.Forms.CheckBox();
            this.lblTestData = new System.Windows.Forms.Label();
            this.txtTestData = new System.Windows.Forms.TextBox();
            this.pnlTestButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnPreview = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.picTestPreview = new System.Windows.Forms.PictureBox();
            this.tlLog = new System.Windows.Forms.TableLayoutPanel();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.pnlLogButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.trayShow = new System.Windows.Forms.ToolStripMenuItem();
            this.trayExit = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCopies)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTemplatePreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTestPreview)).BeginInit();
            this.tabs.SuspendLayout();
            this.tabService.SuspendLayout();
            this.flowService.SuspendLayout();
            this.pnlPortRow.SuspendLayout();
            this.tabPrinters.SuspendLayout();
            this.tlPrinters.SuspendLayout();
            this.pnlPrinterButtons.SuspendLayout();
            this.tabTemplates.SuspendLayout();
            this.tlTemplates.SuspendLayout();
            this.tlTemplateLeft.SuspendLayout();
            this.pnlTemplateButtons.SuspendLayout();
            this.tabTest.SuspendLayout();
            this.tlTest.SuspendLayout();
            this.tlTestLeft.SuspendLayout();
            this.pnlCopiesRow.SuspendLayout();
            this.pnlTestButtons.SuspendLayout();
            this.tabLog.SuspendLayout();
            this.tlLog.SuspendLayout();
            this.pnlLogButtons.SuspendLayout();
            this.SuspendLayout();

            this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabs.Controls.Add(this.tabService);
            this.tabs.Controls.Add(this.tabPrinters);
            this.tabs.Controls.Add(this.tabTemplates);
            this.tabs.Controls.Add(this.tabTest);
            this.tabs.Controls.Add(this.tabLog);
            this.tabs.Padding = new System.Drawing.Point(14, 6);
            this.tabs.Visible = false;

            this.tabService.Text = "Servis";
            this.tabService.UseVisualStyleBackColor = true;
            this.tabService.Padding = new System.Windows.Forms.Padding(16);
            this.tabService.Controls.Add(this.flowService);

            this.flowService.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowService.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowService.WrapContents = false;
            this.flowService.AutoScroll = true;
            this.flowService.Controls.Add(this.lblStatus);
            this.flowService.Controls.Add(this.pnlPortRow);
            this.flowService.Controls.Add(this.lblUrl);
            this.flowService.Controls.Add(this.chkAutoStart);
            this.flowService.Controls.Add(this.chkStartMin);
            this.flowService.Controls.Add(this.lblApiHelp);

            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.lblStatus.Text = "Durum: Durduruldu";

            this.pnlPortRow.AutoSize = true;
            this.pnlPortRow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlPortRow.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.pnlPortRow.WrapContents = false;
            this.pnlPortRow.Margin = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.pnlPortRow.Controls.Add(this.lblPortCaption);
            this.pnlPortRow.Controls.Add(this.numPort);
            this.pnlPortRow.Controls.Add(this.btnStart);
            this.pnlPortRow.Controls.Add(this.btnStop);

            this.lblPortCaption.AutoSize = true;
            this.lblPortCaption.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
            this.lblPortCaption.Text = "Port:";

            this.numPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numPort.Value = new decimal(new int[] { 9123, 0, 0, 0 });
            this.numPort.Margin = new System.Windows.Forms.Padding(3, 6, 16, 3);
            this.numPort.Width = 90;

            this.btnStart.Text = "Servisi Baslat";
            this.btnStart.Size = new System.Drawing.Size(150, 36);
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);

            this.btnStop.Text = "Durdur";
            this.btnStop.Size = new System.Drawing.Size(120, 36);
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);

            this.lblUrl.AutoSize = true;
            this.lblUrl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.lblUrl.Text = "Adres: -";

            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.Text = "Acilista servisi otomatik baslat";
            this.chkAutoStart.CheckedChanged += new System.EventHandler(this.settings_Changed);

            this.chkStartMin.AutoSize = true;
            this.chkStartMin.Margin = new System.Windows.Forms.Padding(3, 3, 3, 14);
            this.chkStartMin.Text = "Simge durumunda (tepsi) baslat";
            this.chkStartMin.CheckedChanged += new System.EventHandler(this.settings_Changed);

            this.lblApiHelp.AutoSize = true;
            this.lblApiHelp.ForeColor = System.Drawing.Color.DimGray;
            this.lblApiHelp.Text =
"API uc noktalari (web uygulamasi icin):\r\n" +
"  GET  /status      -> servis durumu\r\n" +
"  GET  /printers     -> kurulu yazicilar\r\n" +
"  GET  /templates    -> sablon listesi\r\n" +
"  POST /preview      -> PNG onizleme (govde: { template, data })\r\n" +
"  POST /print        -> baski (govde: { template, printer, copies, data | items })";

            // ---------- Yazicilar ----------
            this.tabPrinters.Text = "Yazicilar";
            this.tabPrinters.UseVisualStyleBackColor = true;
            this.tabPrinters.Padding = new System.Windows.Forms.Padding(12);
            this.tabPrinters.Controls.Add(this.tlPrinters);

            this.tlPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlPrinters.ColumnCount = 2;
            this.tlPrinters.RowCount = 2;
            this.tlPrinters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlPrinters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlPrinters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlPrinters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlPrinters.Controls.Add(this.lblDefaultPrinter, 0, 0);
            this.tlPrinters.SetColumnSpan(this.lblDefaultPrinter, 2);
            this.tlPrinters.Controls.Add(this.lstPrinters, 0, 1);
            this.tlPrinters.Controls.Add(this.pnlPrinterButtons, 1, 1);

            this.lblDefaultPrinter.AutoSize = true;
            this.lblDefaultPrinter.Margin = new System.Windows.Forms.Padding(3, 3, 3, 10);
            this.lblDefaultPrinter.Text = "Varsayilan yazici: -";

            this.lstPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPrinters.IntegralHeight = false;

            this.pnlPrinterButtons.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlPrinterButtons.AutoSize = true;
            this.pnlPrinterButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlPrinterButtons.WrapContents = false;
            this.pnlPrinterButtons.Margin = new System.Windows.Forms.Padding(12, 0, 0, 0);
            this.pnlPrinterButtons.Controls.Add(this.btnSetDefault);
            this.pnlPrinterButtons.Controls.Add(this.btnRefreshPrinters);

            this.btnSetDefault.Text = "Varsayilan Yap";
            this.btnSetDefault.Size = new System.Drawing.Size(160, 34);
            this.btnSetDefault.UseVisualStyleBackColor = true;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);

            this.btnRefreshPrinters.Text = "Yenile";
            this.btnRefreshPrinters.Size = new System.Drawing.Size(160, 34);
            this.btnRefreshPrinters.UseVisualStyleBackColor = true;
            this.btnRefreshPrinters.Click += new System.EventHandler(this.btnRefreshPrinters_Click);

            // ---------- Sablonlar ----------
            this.tabTemplates.Text = "Sablonlar";
            this.tabTemplates.UseVisualStyleBackColor = true;
            this.tabTemplates.Padding = new System.Windows.Forms.Padding(12);
            this.tabTemplates.Controls.Add(this.tlTemplates);

            this.tlTemplates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlTemplates.ColumnCount = 2;
            this.tlTemplates.RowCount = 1;
            this.tlTemplates.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 260F));
            this.tlTemplates.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTemplates.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTemplates.Controls.Add(this.tlTemplateLeft, 0, 0);
            this.tlTemplates.Controls.Add(this.picTemplatePreview, 1, 0);

            this.tlTemplateLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlTemplateLeft.ColumnCount = 1;
            this.tlTemplateLeft.RowCount = 2;
            this.tlTemplateLeft.Margin = new System.Windows.Forms.Padding(0, 0, 12, 0);
            this.tlTemplateLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTemplateLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTemplateLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTemplateLeft.Controls.Add(this.lstTemplates, 0, 0);
            this.tlTemplateLeft.Controls.Add(this.pnlTemplateButtons, 0, 1);

            this.lstTemplates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstTemplates.IntegralHeight = false;
            this.lstTemplates.SelectedIndexChanged += new System.EventHandler(this.lstTemplates_SelectedIndexChanged);
            this.lstTemplates.DoubleClick += new System.EventHandler(this.btnEditTemplate_Click);

            this.pnlTemplateButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTemplateButtons.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.pnlTemplateButtons.WrapContents = true;
            this.pnlTemplateButtons.AutoSize = true;
            this.pnlTemplateButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTemplateButtons.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.pnlTemplateButtons.Controls.Add(this.btnNewTemplate);
            this.pnlTemplateButtons.Controls.Add(this.btnEditTemplate);
            this.pnlTemplateButtons.Controls.Add(this.btnDeleteTemplate);
            this.pnlTemplateButtons.Controls.Add(this.btnRefreshTemplates);
            this.pnlTemplateButtons.Controls.Add(this.btnOpenFolder);

            this.btnNewTemplate.Text = "Yeni"; this.btnNewTemplate.Size = new System.Drawing.Size(78, 32);
            this.btnNewTemplate.UseVisualStyleBackColor = true; this.btnNewTemplate.Click += new System.EventHandler(this.btnNewTemplate_Click);
            this.btnEditTemplate.Text = "Duzenle"; this.btnEditTemplate.Size = new System.Drawing.Size(90, 32);
            this.btnEditTemplate.UseVisualStyleBackColor = true; this.btnEditTemplate.Click += new System.EventHandler(this.btnEditTemplate_Click);
            this.btnDeleteTemplate.Text = "Sil"; this.btnDeleteTemplate.Size = new System.Drawing.Size(60, 32);
            this.btnDeleteTemplate.UseVisualStyleBackColor = true; this.btnDeleteTemplate.Click += new System.EventHandler(this.btnDeleteTemplate_Click);
            this.btnRefreshTemplates.Text = "Yenile"; this.btnRefreshTemplates.Size = new System.Drawing.Size(78, 32);
            this.btnRefreshTemplates.UseVisualStyleBackColor = true; this.btnRefreshTemplates.Click += new System.EventHandler(this.btnRefreshTemplates_Click);
            this.btnOpenFolder.Text = "Klasor"; this.btnOpenFolder.Size = new System.Drawing.Size(78, 32);
            this.btnOpenFolder.UseVisualStyleBackColor = true; this.btnOpenFolder.Click += new System.EventHandler(this.btnOpenFolder_Click);

            this.picTemplatePreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picTemplatePreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picTemplatePreview.BackColor = System.Drawing.Color.Gainsboro;
            this.picTemplatePreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;

            // ---------- Test baskisi ----------
            this.tabTest.Text = "Test Baski";
            this.tabTest.UseVisualStyleBackColor = true;
            this.tabTest.Padding = new System.Windows.Forms.Padding(12);
            this.tabTest.Controls.Add(this.tlTest);

            this.tlTest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlTest.ColumnCount = 2;
            this.tlTest.RowCount = 1;
            this.tlTest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 380F));
            this.tlTest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTest.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTest.Controls.Add(this.tlTestLeft, 0, 0);
            this.tlTest.Controls.Add(this.picTestPreview, 1, 0);

            this.tlTestLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlTestLeft.ColumnCount = 1;
            this.tlTestLeft.RowCount = 8;
            this.tlTestLeft.Margin = new System.Windows.Forms.Padding(0, 0, 12, 0);
            this.tlTestLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlTestLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlTestLeft.Controls.Add(this.lblTestTpl, 0, 0);
            this.tlTestLeft.Controls.Add(this.cmbTestTemplate, 0, 1);
            this.tlTestLeft.Controls.Add(this.lblTestPrinter, 0, 2);
            this.tlTestLeft.Controls.Add(this.cmbTestPrinter, 0, 3);
            this.tlTestLeft.Controls.Add(this.pnlCopiesRow, 0, 4);
            this.tlTestLeft.Controls.Add(this.lblTestData, 0, 5);
            this.tlTestLeft.Controls.Add(this.txtTestData, 0, 6);
            this.tlTestLeft.Controls.Add(this.pnlTestButtons, 0, 7);

            this.lblTestTpl.AutoSize = true; this.lblTestTpl.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2); this.lblTestTpl.Text = "Sablon:";
            this.cmbTestTemplate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbTestTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTestTemplate.Margin = new System.Windows.Forms.Padding(3, 0, 3, 8);
            this.cmbTestTemplate.SelectedIndexChanged += new System.EventHandler(this.cmbTestTemplate_SelectedIndexChanged);

            this.lblTestPrinter.AutoSize = true; this.lblTestPrinter.Margin = new System.Windows.Forms.Padding(3, 6, 3, 2); this.lblTestPrinter.Text = "Yazici:";
            this.cmbTestPrinter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbTestPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTestPrinter.Margin = new System.Windows.Forms.Padding(3, 0, 3, 8);

            this.pnlCopiesRow.AutoSize = true;
            this.pnlCopiesRow.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlCopiesRow.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.pnlCopiesRow.WrapContents = false;
            this.pnlCopiesRow.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            this.pnlCopiesRow.Controls.Add(this.lblTestCopies);
            this.pnlCopiesRow.Controls.Add(this.numCopies);
            this.pnlCopiesRow.Controls.Add(this.chkPrintPreview);

            this.lblTestCopies.AutoSize = true; this.lblTestCopies.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0); this.lblTestCopies.Text = "Kopya:";
            this.numCopies.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numCopies.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numCopies.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numCopies.Width = 70; this.numCopies.Margin = new System.Windows.Forms.Padding(3, 5, 16, 3);
            this.chkPrintPreview.AutoSize = true; this.chkPrintPreview.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0); this.chkPrintPreview.Text = "Yazdirmadan once onizle";

            this.lblTestData.AutoSize = true; this.lblTestData.Margin = new System.Windows.Forms.Padding(3, 4, 3, 2); this.lblTestData.Text = "Veri (JSON):";
            this.txtTestData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTestData.Multiline = true;
            this.txtTestData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTestData.WordWrap = false;
            this.txtTestData.Font = new System.Drawing.Font("Consolas", 9.75F);
            this.txtTestData.Margin = new System.Windows.Forms.Padding(3, 0, 3, 8);

            this.pnlTestButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTestButtons.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.pnlTestButtons.WrapContents = false;
            this.pnlTestButtons.AutoSize = true;
            this.pnlTestButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlTestButtons.Controls.Add(this.btnPreview);
            this.pnlTestButtons.Controls.Add(this.btnPrint);

            this.btnPreview.Text = "Onizle"; this.btnPreview.Size = new System.Drawing.Size(120, 38);
            this.btnPreview.UseVisualStyleBackColor = true; this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            this.btnPrint.Text = "Yazdir"; this.btnPrint.Size = new System.Drawing.Size(150, 38);
            this.btnPrint.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnPrint.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.btnPrint.UseVisualStyleBackColor = true; this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);

            this.picTestPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picTestPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picTestPreview.BackColor = System.Drawing.Color.Gainsboro;
            this.picTestPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;

            // ---------- Loglar ----------
            this.tabLog.Text = "Loglar";
            this.tabLog.UseVisualStyleBackColor = true;
            this.tabLog.Padding = new System.Windows.Forms.Padding(12);
            this.tabLog.Controls.Add(this.tlLog);

            this.tlLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlLog.ColumnCount = 1;
            this.tlLog.RowCount = 2;
            this.tlLog.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlLog.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlLog.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tlLog.Controls.Add(this.txtLog, 0, 0);
            this.tlLog.Controls.Add(this.pnlLogButtons, 0, 1);

            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Font = new System.Drawing.Font("Consolas", 9F);

            this.pnlLogButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLogButtons.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.pnlLogButtons.AutoSize = true;
            this.pnlLogButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlLogButtons.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.pnlLogButtons.Controls.Add(this.btnClearLog);

            this.btnClearLog.Text = "Temizle"; this.btnClearLog.Size = new System.Drawing.Size(120, 32);
            this.btnClearLog.UseVisualStyleBackColor = true; this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);

            // ---------- Tepsi ----------
            this.trayShow.Text = "Goster"; this.trayShow.Click += new System.EventHandler(this.trayShow_Click);
            this.trayExit.Text = "Cikis"; this.trayExit.Click += new System.EventHandler(this.trayExit_Click);
            this.trayMenu.Items.Add(this.trayShow);
            this.trayMenu.Items.Add(this.trayExit);
            this.notifyIcon.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico"));
            this.notifyIcon.Text = "Etiket Yazici Servisi";
            this.notifyIcon.Visible = true;
            this.notifyIcon.ContextMenuStrip = this.trayMenu;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.trayShow_Click);

            // ---------- Form ----------
            // kilit panel
            this.pnlLock = new System.Windows.Forms.Panel();
            this.lblLockIcon = new System.Windows.Forms.Label();
            this.lblLockTitle = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnUnlock = new System.Windows.Forms.Button();
            this.lblLockError = new System.Windows.Forms.Label();

            this.pnlLock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLock.BackColor = System.Drawing.Color.White;
            this.pnlLock.Padding = new System.Windows.Forms.Padding(30);

            this.lblLockIcon.Text = "🖨";
            this.lblLockIcon.Font = new System.Drawing.Font("Segoe UI", 32F);
            this.lblLockIcon.AutoSize = true;
            this.lblLockIcon.Location = new System.Drawing.Point(138, 20);

            this.lblLockTitle.Text = "Etiket Yazici Servisi";
            this.lblLockTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.lblLockTitle.AutoSize = true;
            this.lblLockTitle.Location = new System.Drawing.Point(85, 72);

            this.lblServiceStatus = new System.Windows.Forms.Label();
            this.lblServiceStatus.Text = "Servis: Calisiyor";
            this.lblServiceStatus.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblServiceStatus.ForeColor = System.Drawing.Color.Green;
            this.lblServiceStatus.AutoSize = true;
            this.lblServiceStatus.Location = new System.Drawing.Point(110, 100);

            this.btnShowLogin = new System.Windows.Forms.Button();
            this.btnShowLogin.Text = "⚙";
            this.btnShowLogin.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.btnShowLogin.Size = new System.Drawing.Size(30, 30);
            this.btnShowLogin.Location = new System.Drawing.Point(295, 155);
            this.btnShowLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnShowLogin.FlatAppearance.BorderSize = 0;
            this.btnShowLogin.ForeColor = System.Drawing.Color.Gray;
            this.btnShowLogin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnShowLogin.Click += new System.EventHandler(this.btnShowLogin_Click);

            this.txtPassword.Location = new System.Drawing.Point(60, 130);
            this.txtPassword.Size = new System.Drawing.Size(160, 28);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.txtPassword.Visible = false;
            this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);

            this.btnUnlock.Text = "Giris";
            this.btnUnlock.Location = new System.Drawing.Point(228, 129);
            this.btnUnlock.Size = new System.Drawing.Size(60, 30);
            this.btnUnlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUnlock.BackColor = System.Drawing.Color.FromArgb(33, 150, 243);
            this.btnUnlock.ForeColor = System.Drawing.Color.White;
            this.btnUnlock.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnUnlock.FlatAppearance.BorderSize = 0;
            this.btnUnlock.Visible = false;
            this.btnUnlock.Click += new System.EventHandler(this.btnUnlock_Click);

            this.lblLockError.Text = "";
            this.lblLockError.ForeColor = System.Drawing.Color.Red;
            this.lblLockError.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lblLockError.AutoSize = true;
            this.lblLockError.Location = new System.Drawing.Point(60, 163);
            this.lblLockError.Visible = false;

            this.pnlLock.Controls.Add(this.lblLockIcon);
            this.pnlLock.Controls.Add(this.lblLockTitle);
            this.pnlLock.Controls.Add(this.lblServiceStatus);
            this.pnlLock.Controls.Add(this.btnShowLogin);
            this.pnlLock.Controls.Add(this.txtPassword);
            this.pnlLock.Controls.Add(this.btnUnlock);
            this.pnlLock.Controls.Add(this.lblLockError);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(340, 200);
            this.MinimumSize = new System.Drawing.Size(340, 200);
            this.ShowInTaskbar = false;
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.pnlLock);
            this.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico"));
            this.Text = "Etiket Yazici Servisi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCopies)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTemplatePreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picTestPreview)).EndInit();
            this.pnlPortRow.ResumeLayout(false);
            this.pnlPortRow.PerformLayout();
            this.flowService.ResumeLayout(false);
            this.flowService.PerformLayout();
            this.tabService.ResumeLayout(false);
            this.pnlPrinterButtons.ResumeLayout(false);
            this.tlPrinters.ResumeLayout(false);
            this.tlPrinters.PerformLayout();
            this.tabPrinters.ResumeLayout(false);
            this.pnlTemplateButtons.ResumeLayout(false);
            this.tlTemplateLeft.ResumeLayout(false);
            this.tlTemplateLeft.PerformLayout();
            this.tlTemplates.ResumeLayout(false);
            this.tabTemplates.ResumeLayout(false);
            this.pnlCopiesRow.ResumeLayout(false);
            this.pnlCopiesRow.PerformLayout();
            this.pnlTestButtons.ResumeLayout(false);
            this.tlTestLeft.ResumeLayout(false);
            this.tlTestLeft.PerformLayout();
            this.tlTest.ResumeLayout(false);
            this.tabTest.ResumeLayout(false);
            this.pnlLogButtons.ResumeLayout(false);
            this.tlLog.ResumeLayout(false);
            this.tabLog.ResumeLayout(false);
            this.tabs.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
