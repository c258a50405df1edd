using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dalteno.Editor;
using dalteno.Models;
using dalteno.Services;
using Xunit;
using static dalteno.Tests.TestSupport;

namespace dalteno.Tests
{
    /// <summary>
    /// The label designer: its toolbar and the canvas under the mouse.
    /// </summary>
    public class DesignerTests
    {
        /// <summary>
        /// Raises the canvas' mouse events as a real mouse would.
        /// </summary>
        private class MouseCanvas : DesignerCanvas
        {
            public void Drag(PointF from, int dx, int dy)
            {
                var start = Point.Round(from);
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, start.X + dx, start.Y + dy, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, start.X + dx, start.Y + dy, 0));
            }
        }

        [Fact]
        public void ToolbarAddsCopiesDeletesZoomsAndSaves()
        {
            Sta(() =>
            {
                var store = new TemplateStore(TempDir());
                using (var designer = new DesignerForm(store, new LabelTemplate { Id = "tasarim" }))
                {
                    designer.Show();
                    var buttons = Field<ToolStrip>(designer, "_toolbar").Items.OfType<ToolStripButton>().ToDictionary(b => b.Text);
                    var canvas = Field<DesignerCanvas>(designer, "_canvas");
                    var elements = canvas.Template.Elements;

                    foreach (string kind in new[] { "Metin", "Barkod", "QR", "Cizgi", "Kutu", "Resim" })
                        buttons[kind].PerformClick();
                    Assert.Equal(new[] { "text", "barcode", "qr", "line", "rect", "image" }, elements.Select(e => e.Type));
                    Assert.Same(elements[5], canvas.SelectedElement);

                    canvas.SelectedElement = elements[1];
                    buttons["Kopyala"].PerformClick();
                    Assert.Equal(7, elements.Count);
                    Assert.Equal(elements[1].X + 2, elements[6].X);
                    Assert.Equal(elements[1].Y + 2, elements[6].Y);
                    Assert.Equal(elements[1].Value, elements[6].Value);
                    Assert.Equal(7, Field<ListBox>(designer, "_lstElements").Items.Count);

                    buttons["Oge Sil"].PerformClick();
                    Assert.Equal(6, elements.Count);
                    Assert.Null(canvas.SelectedElement);

                    float fit = canvas.Zoom;
                    buttons["Yaklas (+)"].PerformClick();
                    Assert.True(canvas.Zoom > fit);
                    buttons["Uzaklas (-)"].PerformClick();
                    buttons["Uzaklas (-)"].PerformClick();
                    Assert.True(canvas.Zoom < fit);
                    buttons["Sigdir"].PerformClick();
                    Assert.Equal(fit, canvas.Zoom);

                    AnswerNextDialog(DialogResult.OK);
                    buttons["Kaydet"].PerformClick();
                    Assert.True(designer.Saved);
                    Assert.Equal(6, store.Get("tasarim").Elements.Count);
                }
            });
        }

        [Fact]
        public void CanvasMovesAndResizesInTenthsOfAMillimetre()
        {
            Sta(() =>
            {
                var box = new LabelElement { Type = "rect", X = 10, Y = 10, Width = 10, Height = 5 };
                using (var canvas = new MouseCanvas { Size = new Size(440, 300) })
                {
                    canvas.Template = new LabelTemplate { Elements = { box } };
                    int changes = 0;
                    canvas.ElementChanged += (s, e) => changes++;
                    float scale = canvas.Zoom;
                    PointF origin = Field<PointF>(canvas, "_offset");

                    // 9 px at 8 px/mm is 1.125 mm, snapped to 1.1; 4 px is 0.5 mm.
                    Assert.Equal(8f, scale);
                    canvas.Drag(new PointF(origin.X + 15 * scale, origin.Y + 12 * scale), 9, 4);
                    Assert.Same(box, canvas.SelectedElement);
                    Assert.Equal(11.1, box.X);
                    Assert.Equal(10.5, box.Y);

                    // The bottom-right handle grows the box and leaves its corner in place.
                    canvas.Drag(new PointF(origin.X + (float)(box.X + box.Width) * scale, origin.Y + (float)(box.Y + box.Height) * scale), 8, -4);
                    Assert.Equal(11.0, box.Width);
                    Assert.Equal(4.5, box.Height);
                    Assert.Equal(11.1, box.X);
                    Assert.Equal(4, changes);
                }
            });
        }
    }
}
