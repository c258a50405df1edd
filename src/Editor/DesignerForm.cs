/*
 * Runs a label template editor that works on a JSON round-trip copy of the given template, or on a
 * fresh 50 by 30 template when none is given. The copy is drawn on a DesignerCanvas, and a ListBox
 * of elements and two PropertyGrids are kept in step with the canvas selection and with edits made
 * on it. The add, duplicate and delete buttons change the template's Elements list, reload the
 * canvas and then rebuild the list. The _syncing flag stops the list and the canvas from
 * re-triggering each other's selection handlers. Saving asks for an id when one is needed, cleans
 * it for use as a file name, confirms overwrites through the TemplateStore and reports the result
 * through Saved and SavedTemplateId.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using dalteno.Models;
using dalteno.Services;

namespace dalteno.Editor
{
    /// <summary>
    /// Sürükle-bırak etiket tasarım editörü. Solda tuval, sağda öge listesi,
    /// öge özellikleri ve kağıt ayarları bulunur.
    /// </summary>
    public class DesignerForm : Form
    {
        /// <summary>
        /// Used both to check whether an id already exists and to write the template.
        /// </summary>
        private readonly TemplateStore _store;
        /// <summary>
        /// The working copy that the canvas, the paper grid and the element list all share, so an
        /// edit made in one place is seen by the others.
        /// </summary>
        private LabelTemplate _template;
        private DesignerCanvas _canvas;
        private ListBox _lstElements;
        private PropertyGrid _propElement;
        private PropertyGrid _propPaper;
        private ToolStrip _toolbar;
        /// <summary>
        /// Raised while the list is being filled or changed from code, so
        /// LstElements_SelectedIndexChanged and Canvas_SelectionChanged do not feed each other's
        /// selection back.
        /// </summary>
        private bool _syncing;

        /// <summary>
        /// Becomes true after the first successful save and stays true even if a later save fails.
        /// </summary>
        public bool Saved { get; private set; }
        public string SavedTemplateId { get; private set; }

        public DesignerForm(TemplateStore store, LabelTemplate template)
        {
            _store = store;
            // Editing a clone leaves the caller's object untouched until the store writes the
            // copy.
            _template = template != null ? CloneTemplate(template) : NewTemplate();
            // BuildUi must run first because LoadTemplate uses _canvas, _propPaper and
            // _lstElements, which are created here.
            BuildUi();
            LoadTemplate(_template);
        }

        private void BuildUi()
        {
            Text = "Etiket Tasarim Editoru";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1080, 700);
            MinimumSize = new Size(820, 560);
            AutoScaleMode = AutoScaleMode.Dpi;

            // Tuval
            Panel canvasHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0) };
            _canvas = new DesignerCanvas { Dock = DockStyle.Fill };
            // Canvas events drive the list and the grids, so clicks and drags on the canvas show
            // up in the side panel.
            _canvas.SelectionChanged += Canvas_SelectionChanged;
            _canvas.ElementChanged += Canvas_ElementChanged;
            canvasHost.Controls.Add(_canvas);

            // Sağ panel
            TableLayoutPanel right = new TableLayoutPanel
            {
                Dock = DockStyle.Right,
                Width = 340,
                ColumnCount = 1,
                RowCount = 6,
                Padding = new Padding(6)
            };
            // The six rows pair each caption with its control, and the element grid's percent row
            // takes whatever height the fixed rows leave.
            right.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            right.RowStyles.Add(new RowStyle(SizeType.AutoSize));           // başlık Ögeler
            right.RowStyles.Add(new RowStyle(SizeType.Absolute, 130));      // liste
            right.RowStyles.Add(new RowStyle(SizeType.AutoSize));           // başlık Oge Ozellikleri
            right.RowStyles.Add(new RowStyle(SizeType.Percent, 100));       // property grid
            right.RowStyles.Add(new RowStyle(SizeType.AutoSize));           // başlık Kağıt
            right.RowStyles.Add(new RowStyle(SizeType.Absolute, 180));      // kağıt griddi

            _lstElements = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            _lstElements.SelectedIndexChanged += LstElements_SelectedIndexChanged;

            _propElement = new PropertyGrid { Dock = DockStyle.Fill, PropertySort = PropertySort.Categorized, ToolbarVisible = false };
            // A grid edit has already changed the element, so the canvas redraws from the template
            // and the list rows are re-read in case an element's display text changed.
            _propElement.PropertyValueChanged += (s, e) => { _canvas.ReloadTemplate(); RefreshElementListText(); };

            _propPaper = new PropertyGrid { Dock = DockStyle.Fill, PropertySort = PropertySort.Categorized, ToolbarVisible = false };
            // Paper settings can change the label's size, so the zoom is fitted again after the
            // redraw.
            _propPaper.PropertyValueChanged += (s, e) => { _canvas.ReloadTemplate(); _canvas.ZoomFit(); };

            right.Controls.Add(MakeCaption("Ogeler"), 0, 0);
            right.Controls.Add(_lstElements, 0, 1);
            right.Controls.Add(MakeCaption("Oge Ozellikleri"), 0, 2);
            right.Controls.Add(_propElement, 0, 3);
            right.Controls.Add(MakeCaption("Kagit Ayarlari"), 0, 4);
            right.Controls.Add(_propPaper, 0, 5);

            // Üst araç çubuğu
            _toolbar = BuildToolbar();

            // The Fill host is added first so it is docked last, after the toolbar and right panel
            // have claimed their edges.
            Controls.Add(canvasHost);
            Controls.Add(right);
            Controls.Add(_toolbar);
        }

        private ToolStrip BuildToolbar()
        {
            ToolStrip bar = new ToolStrip
            {
                Dock = DockStyle.Top,
                GripStyle = ToolStripGripStyle.Hidden,
                ImageScalingSize = new Size(18, 18)
            };
            bar.Items.Add(MakeButton("Kaydet", BtnSave_Click));
            bar.Items.Add(MakeButton("Farkli Kaydet", BtnSaveAs_Click));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(new ToolStripLabel("Ekle:"));
            // Each add button passes a type key to AddElement, and DefaultElement turns any key it
            // does not match into a text element.
            bar.Items.Add(MakeButton("Metin", (s, e) => AddElement("text")));
            bar.Items.Add(MakeButton("Barkod", (s, e) => AddElement("barcode")));
            bar.Items.Add(MakeButton("QR", (s, e) => AddElement("qr")));
            bar.Items.Add(MakeButton("Cizgi", (s, e) => AddElement("line")));
            bar.Items.Add(MakeButton("Kutu", (s, e) => AddElement("rect")));
            bar.Items.Add(MakeButton("Resim", (s, e) => AddElement("image")));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(MakeButton("Kopyala", BtnDuplicate_Click));
            bar.Items.Add(MakeButton("Oge Sil", BtnDeleteElement_Click));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(MakeButton("Yaklas (+)", (s, e) => _canvas.ZoomIn()));
            bar.Items.Add(MakeButton("Uzaklas (-)", (s, e) => _canvas.ZoomOut()));
            bar.Items.Add(MakeButton("Sigdir", (s, e) => _canvas.ZoomFit()));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(MakeButton("Kapat", (s, e) => Close()));
            return bar;
        }

        private static ToolStripButton MakeButton(string text, EventHandler onClick)
        {
            ToolStripButton b = new ToolStripButton(text) { DisplayStyle = ToolStripItemDisplayStyle.Text, AutoToolTip = false };
            b.Click += onClick;
            return b;
        }

        private static Label MakeCaption(string text)
        {
            // Dock Fill inside an AutoSize row makes the caption span the panel's width.
            return new Label
            {
                Text = text,
                AutoSize = false,
                Dock = DockStyle.Fill,
                Height = 22,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                Padding = new Padding(2, 4, 0, 2)
            };
        }

        // ---------------- Yükleme / senkron ----------------

        private void LoadTemplate(LabelTemplate tpl)
        {
            _template = tpl;
            _canvas.Template = _template;
            // The paper grid edits the template object itself, so its changes reach the canvas
            // after ReloadTemplate.
            _propPaper.SelectedObject = _template;
            RebuildElementList();
            UpdateTitle();
        }

        private void RebuildElementList()
        {
            // Clearing the items raises SelectedIndexChanged, and the flag keeps that from pushing
            // a null selection to the canvas.
            _syncing = true;
            _lstElements.BeginUpdate();
            _lstElements.Items.Clear();
            if (_template.Elements != null)
            {
                foreach (LabelElement el in _template.Elements)
                    _lstElements.Items.Add(el);
            }
            _lstElements.EndUpdate();
            _syncing = false;
            // This runs after _syncing is lowered, so the list handler also sets the canvas
            // selection, to the same element.
            if (_canvas.SelectedElement != null)
                _lstElements.SelectedItem = _canvas.SelectedElement;
        }

        private void RefreshElementListText()
        {
            // Assigning each item to its own slot makes the ListBox read its ToString again, and
            // the saved index puts the highlight back on the same row afterwards.
            int idx = _lstElements.SelectedIndex;
            _lstElements.BeginUpdate();
            for (int i = 0; i < _lstElements.Items.Count; i++)
            {
                object o = _lstElements.Items[i];
                _lstElements.Items[i] = o; // ToString yeniden okunur
            }
            _lstElements.SelectedIndex = idx;
            _lstElements.EndUpdate();
        }

        private void UpdateTitle()
        {
            Text = "Etiket Tasarim Editoru - " + (_template.DisplayName ?? "(adsiz)");
        }

        private void Canvas_SelectionChanged(object sender, EventArgs e)
        {
            // Follows the canvas selection, including null, which empties the element grid.
            _propElement.SelectedObject = _canvas.SelectedElement;
            // Only a non-null selection is copied to the list, so deselecting on the canvas leaves
            // the last list row highlighted.
            if (_canvas.SelectedElement != null && !_syncing)
            {
                _syncing = true;
                _lstElements.SelectedItem = _canvas.SelectedElement;
                _syncing = false;
            }
        }

        private void Canvas_ElementChanged(object sender, EventArgs e)
        {
            // Drags on the canvas change element values behind the grid's back, so the grid has to
            // read them again.
            _propElement.Refresh();
            RefreshElementListText();
        }

        private void LstElements_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list was changed by code, so the change should not reach the canvas again.
            if (_syncing) return;
            LabelElement el = _lstElements.SelectedItem as LabelElement;
            _canvas.SelectedElement = el;
        }

        // ---------------- Öge işlemleri ----------------

        private void AddElement(string type)
        {
            // The canvas is reloaded before the list is rebuilt and the element selected, so the
            // new element is known to the canvas when it becomes the selection.
            LabelElement el = DefaultElement(type);
            _template.Elements.Add(el);
            _canvas.ReloadTemplate();
            RebuildElementList();
            _canvas.SelectedElement = el;
        }

        private void BtnDuplicate_Click(object sender, EventArgs e)
        {
            LabelElement sel = _canvas.SelectedElement;
            if (sel == null) return;
            LabelElement copy = sel.Clone();
            // Shifted by 2 in the template's units so the copy does not sit exactly on top of the
            // original.
            copy.X += 2;
            copy.Y += 2;
            _template.Elements.Add(copy);
            _canvas.ReloadTemplate();
            RebuildElementList();
            _canvas.SelectedElement = copy;
        }

        private void BtnDeleteElement_Click(object sender, EventArgs e)
        {
            LabelElement sel = _canvas.SelectedElement;
            if (sel == null) return;
            _template.Elements.Remove(sel);
            // The selection is cleared before the reload so the canvas and RebuildElementList do
            // not try to keep an element that is no longer in the template.
            _canvas.SelectedElement = null;
            _canvas.ReloadTemplate();
            RebuildElementList();
        }

        /// <summary>
        /// Every default element starts at (3,3). A line has Height 0, and barcode and QR values
        /// start as double-brace placeholders.
        /// </summary>
        private static LabelElement DefaultElement(string type)
        {
            switch (type)
            {
                case "barcode":
                    return new LabelElement { Type = "barcode", X = 3, Y = 3, Width = 40, Height = 15, Format = "Code128", Value = "{{barkod}}", ShowText = true };
                case "qr":
                    return new LabelElement { Type = "qr", X = 3, Y = 3, Width = 20, Height = 20, Value = "{{qr}}" };
                case "line":
                    return new LabelElement { Type = "line", X = 3, Y = 3, Width = 30, Height = 0, Thickness = 0.3 };
                case "rect":
                    return new LabelElement { Type = "rect", X = 3, Y = 3, Width = 30, Height = 15, Thickness = 0.3 };
                case "image":
                    return new LabelElement { Type = "image", X = 3, Y = 3, Width = 20, Height = 20, Src = "" };
                default:
                    return new LabelElement { Type = "text", X = 3, Y = 3, Width = 35, Height = 8, FontSize = 10, Text = "Metin" };
            }
        }

        // ---------------- Kaydet ----------------

        private void BtnSave_Click(object sender, EventArgs e) { SaveTemplate(string.IsNullOrWhiteSpace(_template.Id), false); }

        /// <summary>
        /// Save As always asks for an id and treats the result as a new template.
        /// </summary>
        private void BtnSaveAs_Click(object sender, EventArgs e) { SaveTemplate(true, true); }

        /// <summary>
        /// A plain Save with Id "a" skips the prompt and writes under "a", while a blank Id makes
        /// BtnSave_Click pass askId as true so the prompt appears.
        /// </summary>
        private void SaveTemplate(bool askId, bool forceNew = false)
        {
            if (askId)
            {
                // forceNew offers an empty box so Save As does not suggest the current id.
                string currentId = forceNew ? "" : (_template.Id ?? "");
                string id = Prompt("Sablon kimligi (id) - dosya adi olarak kullanilir:", "Kaydet", currentId);
                // Cancel returns null, and both null and blank input end the save with nothing
                // changed.
                if (string.IsNullOrWhiteSpace(id)) return;
                id = SanitizeId(id);
                // Overwrite is only confirmed for a different id. Re-saving "Etiket1" after typing
                // "etiket1" matches case-insensitively and asks nothing.
                if (forceNew || !string.Equals(id, _template.Id, StringComparison.OrdinalIgnoreCase))
                {
                    if (_store.Exists(id) &&
                        MessageBox.Show(this, "'" + id + "' zaten var. Uzerine yazilsin mi?", "Onay",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;
                }
                _template.Id = id;
                // A template without a name takes its id as its name.
                if (string.IsNullOrWhiteSpace(_template.Name)) _template.Name = id;
            }
            // Last guard before the store write, for any path that arrives here still without an
            // id.
            if (string.IsNullOrWhiteSpace(_template.Id))
            {
                MessageBox.Show(this, "Sablon kimligi (id) bos olamaz.", "Uyari",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                _store.Save(_template);
                // These are set only once _store.Save has returned without throwing.
                Saved = true;
                SavedTemplateId = _template.Id;
                // The paper grid is refreshed so it shows the Id and Name that the save may have
                // just set.
                _propPaper.Refresh();
                UpdateTitle();
                MessageBox.Show(this, "Sablon kaydedildi.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception from the store is shown as its message, and Saved and
                // SavedTemplateId keep their earlier values.
                MessageBox.Show(this, ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string SanitizeId(string id)
        {
            // Every character the platform rejects in file names becomes '-', so "a/b" gives
            // "a-b", and the trim removes surrounding spaces only after the replacements.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) id = id.Replace(c, '-');
            return id.Trim();
        }

        private static LabelTemplate CloneTemplate(LabelTemplate t)
        {
            // A deep copy through Json.NET, so the clone carries only what the serializer writes
            // out.
            string json = JsonConvert.SerializeObject(t);
            return JsonConvert.DeserializeObject<LabelTemplate>(json);
        }

        private static LabelTemplate NewTemplate()
        {
            // The empty Id makes the first plain Save open the id prompt.
            return new LabelTemplate { Id = "", Name = "Yeni Sablon", Width = 50, Height = 30, Dpi = 203 };
        }

        /// <summary>
        /// Shows a small modal input box and returns the typed text on OK, or null on Cancel or
        /// close.
        /// </summary>
        private string Prompt(string message, string title, string defaultValue)
        {
            using (Form f = new Form())
            {
                f.Text = title;
                f.StartPosition = FormStartPosition.CenterParent;
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.MinimizeBox = false; f.MaximizeBox = false;
                f.ClientSize = new Size(420, 130);
                Label lbl = new Label { Text = message, Left = 12, Top = 14, Width = 396, Height = 36 };
                TextBox txt = new TextBox { Left = 12, Top = 52, Width = 396, Text = defaultValue ?? "" };
                // Giving the buttons a DialogResult closes the dialog on click, and AcceptButton
                // and CancelButton map Enter and Escape to them.
                Button ok = new Button { Text = "Tamam", DialogResult = DialogResult.OK, Left = 232, Top = 88, Width = 80 };
                Button cancel = new Button { Text = "Iptal", DialogResult = DialogResult.Cancel, Left = 320, Top = 88, Width = 80 };
                f.Controls.AddRange(new Control[] { lbl, txt, ok, cancel });
                f.AcceptButton = ok; f.CancelButton = cancel;
                // The text is read while the form is still alive, before the using block disposes
                // it.
                return f.ShowDialog(this) == DialogResult.OK ? txt.Text : null;
            }
        }
    }
}
