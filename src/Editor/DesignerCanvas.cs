/*
 * Shows a label template as a scaled bitmap preview on a dark surface and lets the user select,
 * drag and resize its elements with the mouse. Template and element geometry are in millimetres.
 * _scale (pixels per mm) and _offset (pixels) map that geometry to the screen through ElementRect
 * and LabelRect, which painting, hit testing and handle checks all share. A mouse-down starts a
 * Move or Resize drag and snapshots the element's rectangle. Each mouse-move rebuilds the element
 * from that snapshot plus the pointer delta, re-renders the bitmap and raises ElementChanged, and
 * mouse-up ends the drag.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using dalteno.Models;
using dalteno.Services;

namespace dalteno.Editor
{
    /// <summary>
    /// Etiketi realistik onizleyip eleman secme, surukleme ve
    /// boyutlandirma yapan tasarim yuzeyi.
    /// </summary>
    public class DesignerCanvas : Control
    {
        /// <summary>
        /// Raised by the Template and SelectedElement setters, and when a mouse-down picks a
        /// different element or none.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised on every mouse-move during a drag and once more on mouse-up, so listeners see
        /// both live and final positions.
        /// </summary>
        public event EventHandler ElementChanged;

        private LabelTemplate _template;
        private LabelElement _selected;
        private Bitmap _rendered;          // etiketin realistik onizlemesi
        private float _scale = 4f;         // piksel / mm
        /// <summary>
        /// True until ZoomIn or ZoomOut is used; while it is set, every resize re-fits the label to
        /// the control.
        /// </summary>
        private bool _autoFit = true;
        /// <summary>
        /// Pixel position of the label's top-left corner inside the control; 20 px is the minimum
        /// margin that all recentering keeps.
        /// </summary>
        private PointF _offset = new PointF(20, 20);

        private DragMode _drag = DragMode.None;
        /// <summary>
        /// Pointer location at mouse-down; each delta is measured from here, not from the previous
        /// move.
        /// </summary>
        private PointF _dragStart;
        /// <summary>
        /// The element's mm rectangle at mouse-down; moves and resizes rebuild from it, so Snap
        /// rounding does not build up across moves.
        /// </summary>
        private RectangleF _origRectMm;
        private int _handle = -1;          // 0-7 sol ust ... sol orta

        private const int HandleSize = 8;
        private const float MinSizeMm = 1f;

        public DesignerCanvas()
        {
            // Double buffering matters because each drag step repaints the whole label;
            // ResizeRedraw repaints after every size change.
            DoubleBuffered = true;
            BackColor = Color.FromArgb(60, 63, 70);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public LabelTemplate Template
        {
            get { return _template; }
            set
            {
                // A new template drops the selection and returns to fit-to-window zoom.
                _template = value;
                _selected = null;
                _autoFit = true;
                RenderLabel();
                ZoomFit();
                OnSelectionChanged();
            }
        }

        public LabelElement SelectedElement
        {
            get { return _selected; }
            // Repaints and raises SelectionChanged even when the assigned element is the same one.
            set { _selected = value; Invalidate(); OnSelectionChanged(); }
        }

        public float Zoom { get { return _scale; } }

        // --------------------------------------------------------------
        // Yakinlastirma
        // --------------------------------------------------------------

        public void ReloadTemplate()
        {
            // Re-renders the bitmap after element properties change, and keeps the current zoom
            // and offset.
            RenderLabel();
            Invalidate();
        }

        public void ZoomIn()
        {
            _autoFit = false;
            // Each step multiplies by 1.2 (4 becomes 4.8, then 5.76 px/mm), clamps to 1..60 and
            // pins the label to the top.
            _scale *= 1.2f;
            ClampScale();
            RecenterTop();
            Invalidate();
        }

        public void ZoomOut()
        {
            _autoFit = false;
            // Dividing by the same 1.2 reverses a ZoomIn, unless the clamp cut that step short.
            _scale /= 1.2f;
            ClampScale();
            RecenterTop();
            Invalidate();
        }

        public void ZoomFit()
        {
            if (_template == null) return;
            // Leaves 20 px on each side. For example, a 440x300 control and a 50x30 mm label give
            // 400/50 = 8 and 260/30 ≈ 8.67, so the scale is 8. The scale is never below 1 px/mm,
            // and Math.Max(1, ...) guards against zero-size templates.
            float availW = Math.Max(10, Width - 40);
            float availH = Math.Max(10, Height - 40);
            float fitW = (float)(availW / Math.Max(1, _template.Width));
            float fitH = (float)(availH / Math.Max(1, _template.Height));
            _scale = Math.Max(1f, Math.Min(fitW, fitH));
            _autoFit = true;
            Recenter();
            Invalidate();
        }

        private void ClampScale()
        {
            if (_scale < 1f) _scale = 1f;
            if (_scale > 60f) _scale = 60f;
        }

        private void Recenter()
        {
            if (_template == null) return;
            float labW = (float)(_template.Width * _scale);
            float labH = (float)(_template.Height * _scale);
            // Centres the label when it fits and otherwise keeps a 20 px margin; with 440x300 at
            // scale 8, the 400x240 px label lands at (20, 30).
            _offset = new PointF(Math.Max(20, (Width - labW) / 2f),
                                 Math.Max(20, (Height - labH) / 2f));
        }

        // ZoomIn/ZoomOut sonrasi: etiketi yatayda ortala ama dikeyde en ustten baslat.
        private void RecenterTop()
        {
            if (_template == null) return;
            float labW = (float)(_template.Width * _scale);
            _offset = new PointF(Math.Max(20, (Width - labW) / 2f), 20f);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // After a manual zoom only the position follows the new size, and it is centred
            // vertically as well, unlike RecenterTop.
            if (_autoFit) ZoomFit(); else Recenter();
        }

        // --------------------------------------------------------------
        // Gosterim
        // --------------------------------------------------------------

        private void RenderLabel()
        {
            // The previous bitmap is disposed before it is replaced, since every drag step renders
            // a new one.
            _rendered?.Dispose();
            _rendered = null;
            if (_template == null) return;
            try
            {
                _rendered = LabelRenderer.Render(_template, SampleData.For(_template));
            }
            catch
            {
                // Any rendering exception leaves no bitmap; OnPaint then shows the white label
                // with element frames, so editing can go on.
                _rendered = null;
            }
        }

        private RectangleF ElementRect(LabelElement el)
        {
            // Element coordinates are mm relative to the label's top-left, so they are scaled and
            // then offset. For example, X = 10 at scale 8 with offset 20 gives 100 px. Negative
            // sizes count as zero.
            return new RectangleF(
                _offset.X + (float)(el.X * _scale),
                _offset.Y + (float)(el.Y * _scale),
                (float)(Math.Max(el.Width, 0) * _scale),
                (float)(Math.Max(el.Height, 0) * _scale));
        }

        private RectangleF LabelRect()
        {
            return new RectangleF(
                _offset.X,
                _offset.Y,
                (float)(_template.Width * _scale),
                (float)(_template.Height * _scale));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            if (_template == null) return;

            RectangleF r = LabelRect();

            // golge
            using (var shadow = new SolidBrush(Color.FromArgb(40, 0, 0, 0)))
                g.FillRectangle(shadow, r.X + 4, r.Y + 4, r.Width, r.Height);

            // beyaz etiket zemini
            using (var white = new SolidBrush(Color.White))
                g.FillRectangle(white, r.X, r.Y, r.Width, r.Height);

            if (_rendered != null)
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The bitmap is stretched into the label rectangle, so changing the zoom needs no
                // re-render.
                g.DrawImage(_rendered, r.X, r.Y, r.Width, r.Height);
            }

            using (var border = new Pen(Color.Black))
                g.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);

            // tum elementlerin tasarim cerceveleri (ince, kesikli)
            if (_template.Elements != null)
            {
                using (var pen = new Pen(Color.FromArgb(120, 0, 120, 215)))
                {
                    pen.DashStyle = DashStyle.Dot;
                    foreach (var el in _template.Elements)
                    {
                        // The selected element is skipped here and drawn afterwards in solid blue,
                        // so it sits on top.
                        if (el == _selected) continue;
                        RectangleF er = ElementRect(el);
                        // Frames are at least 1 px, so zero-size elements stay visible.
                        g.DrawRectangle(pen, er.X, er.Y,
                            Math.Max(1f, er.Width), Math.Max(1f, er.Height));
                    }
                }
            }

            // secili eleman
            if (_selected != null)
            {
                RectangleF sr = ElementRect(_selected);
                using (var pen = new Pen(Color.DodgerBlue, 2f))
                    g.DrawRectangle(pen, sr.X, sr.Y,
                        Math.Max(1f, sr.Width), Math.Max(1f, sr.Height));

                // tutamaçlar
                foreach (var h in HandlePoints(sr))
                {
                    Rectangle hr = HandleRect(h);
                    using (var hb = new SolidBrush(Color.White))
                        g.FillRectangle(hb, hr);
                    using (var hp = new Pen(Color.DodgerBlue))
                        g.DrawRectangle(hp, hr.X, hr.Y, hr.Width, hr.Height);
                }
            }
        }

        private PointF[] HandlePoints(RectangleF r)
        {
            float cx = r.X + r.Width / 2f;
            float cy = r.Y + r.Height / 2f;
            // Index 0 is top-left, and the order runs clockwise through top, top-right, right,
            // bottom-right, bottom and bottom-left to left; _handle and the switch in ApplyResize
            // depend on this order.
            return new[]
            {
                new PointF(r.X, r.Y), new PointF(cx, r.Y), new PointF(r.Right, r.Y),
                new PointF(r.Right, cy), new PointF(r.Right, r.Bottom),
                new PointF(cx, r.Bottom), new PointF(r.X, r.Bottom), new PointF(r.X, cy)
            };
        }

        private Rectangle HandleRect(PointF p)
        {
            // An 8 px square centred on the point, with coordinates truncated to integers.
            return new Rectangle((int)(p.X - HandleSize / 2f),
                (int)(p.Y - HandleSize / 2f), HandleSize, HandleSize);
        }

        // --------------------------------------------------------------
        // Etkileşim
        // --------------------------------------------------------------

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_template == null) return;
            Focus();

            // Handles are tested before elements, so a handle reaching outside the frame resizes
            // instead of selecting whatever lies under it.
            if (_selected != null)
            {
                RectangleF sr = ElementRect(_selected);
                var pts = HandlePoints(sr);
                for (int i = 0; i < pts.Length; i++)
                {
                    if (HandleRect(pts[i]).Contains(e.Location))
                    {
                        _drag = DragMode.Resize;
                        _handle = i;
                        _dragStart = e.Location;
                        _origRectMm = new RectangleF(
                            (float)_selected.X, (float)_selected.Y,
                            (float)_selected.Width, (float)_selected.Height);
                        // Returning here keeps the hit test below from changing the selection when
                        // a resize starts.
                        return;
                    }
                }
            }

            LabelElement hit = HitTest(e.Location);
            // Clicking empty space clears the selection and starts no drag.
            if (hit != _selected)
            {
                _selected = hit;
                OnSelectionChanged();
                Invalidate();
            }

            if (hit != null)
            {
                _drag = DragMode.Move;
                _dragStart = e.Location;
                _origRectMm = new RectangleF(
                    (float)hit.X, (float)hit.Y, (float)hit.Width, (float)hit.Height);
            }
        }

        private LabelElement HitTest(Point p)
        {
            if (_template == null || _template.Elements == null) return null;
            // Walks from the end of the list because later elements are painted over earlier ones,
            // so the topmost element wins.
            for (int i = _template.Elements.Count - 1; i >= 0; i--)
            {
                LabelElement el = _template.Elements[i];
                RectangleF r = ElementRect(el);
                // Two pixels of slack keep thin or zero-size elements clickable.
                r.Inflate(2, 2);
                if (r.Contains(p)) return el;
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_drag == DragMode.None || _selected == null) return;

            // Converts pixels to mm: at scale 8, a 12 px move is 1.5 mm.
            float dxMm = (e.X - _dragStart.X) / _scale;
            float dyMm = (e.Y - _dragStart.Y) / _scale;

            if (_drag == DragMode.Move)
            {
                // Moves stop at the label's left and top edges (0 mm); the right and bottom are
                // not bounded here.
                _selected.X = Snap(Math.Max(0, _origRectMm.X + dxMm));
                _selected.Y = Snap(Math.Max(0, _origRectMm.Y + dyMm));
            }
            else if (_drag == DragMode.Resize)
            {
                ApplyResize(dxMm, dyMm);
            }

            // The bitmap is re-rendered on every move so the preview follows the drag.
            RenderLabel();
            Invalidate();
            ElementChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyResize(float dxMm, float dyMm)
        {
            // Works from the mouse-down rectangle. For example, handle 0 on (10, 5, 20, 10) mm
            // with a delta of (3, -2) gives (13, 3, 17, 12), so the bottom-right corner stays
            // fixed.
            float x = _origRectMm.X, y = _origRectMm.Y;
            float w = _origRectMm.Width, h = _origRectMm.Height;

            switch (_handle)
            {
                case 0: x += dxMm; y += dyMm; w -= dxMm; h -= dyMm; break; // sol ust
                case 1: y += dyMm; h -= dyMm; break;                       // ust
                case 2: y += dyMm; w += dxMm; h -= dyMm; break;            // sag ust
                case 3: w += dxMm; break;                                  // sag
                case 4: w += dxMm; h += dyMm; break;                       // sag alt
                case 5: h += dyMm; break;                                  // alt
                case 6: x += dxMm; w -= dxMm; h += dyMm; break;            // sol alt
                case 7: x += dxMm; w -= dxMm; break;                       // sol
            }

            // Past the minimum, the size holds at 1 mm and the position falls back to the
            // element's current value rather than the snapshot. For example, dragging the left
            // handle 25 mm right on a 20 mm element leaves width 1 at the last X reached.
            if (w < MinSizeMm) { w = MinSizeMm; x = (float)_selected.X; }
            if (h < MinSizeMm) { h = MinSizeMm; y = (float)_selected.Y; }
            // Clamped after the size check, so an element never starts left of or above the label;
            // the size gives back what the clamp takes, so the far edge stays where it was.
            if (x < 0) { w += x; x = 0; }
            if (y < 0) { h += y; y = 0; }

            // Every result is rounded to 0.1 mm.
            _selected.X = Snap(x);
            _selected.Y = Snap(y);
            _selected.Width = Snap(w);
            _selected.Height = Snap(h);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_drag != DragMode.None)
            {
                // A plain click with no movement also ends here and still raises ElementChanged.
                _drag = DragMode.None;
                _handle = -1;
                ElementChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static double Snap(float mm)
        {
            // Rounds to 0.1 mm: 2.34 becomes 2.3 and 2.36 becomes 2.4.
            return Math.Round(mm * 10d) / 10d;
        }

        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the rendered bitmap is released here; the template is left alone.
            if (disposing) _rendered?.Dispose();
            base.Dispose(disposing);
        }

        private enum DragMode { None, Move, Resize }
    }
}
