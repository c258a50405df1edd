using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using dalteno.Models;
using Newtonsoft.Json.Linq;

namespace dalteno.Services
{
    /// <summary>
    /// Sistem yazicilarini listeler ve etiketleri System.Drawing.Printing ile basar:
    /// her etiket bir sayfa, sayfa boyutu sablonun kagit boyutu.
    /// </summary>
    public static class PrinterService
    {
        public static List<string> GetPrinters()
        {
            var list = new List<string>();
            foreach (string name in PrinterSettings.InstalledPrinters) list.Add(name);
            return list;
        }

        /// <summary>
        /// The system default printer, or null when there is none.
        /// </summary>
        public static string GetDefaultPrinter()
        {
            string name = new PrinterSettings().PrinterName;
            return string.IsNullOrWhiteSpace(name) ? null : name;
        }

        /// <summary>
        /// Prints each record copies times, one label a page, and returns the number of labels.
        /// An empty printer means the system default. With preview the same document opens in a
        /// print preview window instead.
        /// </summary>
        public static int Print(LabelTemplate tpl, List<JObject> datas, string printer, int copies, bool preview, Action<string> log)
        {
            var pages = new List<JObject>();
            foreach (JObject data in datas)
                for (int i = 0; i < copies; i++) pages.Add(data);

            using (var doc = new PrintDocument())
            {
                doc.DocumentName = tpl.DisplayName ?? "Etiket";
                if (!string.IsNullOrWhiteSpace(printer))
                {
                    if (!GetPrinters().Contains(printer)) throw new InvalidOperationException("Yazici bulunamadi: " + printer);
                    doc.PrinterSettings.PrinterName = printer;
                }
                doc.DefaultPageSettings.PaperSize = new PaperSize("Etiket", Hundredths(tpl.Width), Hundredths(tpl.Height));
                doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                int next = 0;
                // A preview window renders the document again when printed from it.
                doc.BeginPrint += (s, e) => next = 0;
                doc.PrintPage += (s, e) =>
                {
                    using (Bitmap bmp = LabelRenderer.Render(tpl, pages[next]))
                    {
                        e.Graphics.PageUnit = GraphicsUnit.Millimeter;
                        e.Graphics.DrawImage(bmp, (float)tpl.MarginX, (float)tpl.MarginY, (float)tpl.Width, (float)tpl.Height);
                    }
                    next++;
                    e.HasMorePages = next < pages.Count;
                };

                if (preview)
                {
                    using (var dialog = new PrintPreviewDialog { Document = doc })
                        dialog.ShowDialog();
                }
                else
                {
                    doc.Print();
                }
                log?.Invoke(string.Format("Yazici isi: '{0}' {1} etiket -> {2}", doc.DocumentName, pages.Count, doc.PrinterSettings.PrinterName));
            }
            return pages.Count;
        }

        /// <summary>
        /// Millimetres to the hundredths of an inch that PaperSize takes.
        /// </summary>
        private static int Hundredths(double mm)
        {
            return (int)Math.Round(mm / 25.4 * 100);
        }
    }
}
