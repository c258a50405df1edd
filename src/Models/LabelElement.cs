using Newtonsoft.Json;
using System.ComponentModel;

namespace dalteno.Models
{
    /// <summary>
    /// One item on a label. Position and size are in millimetres from the label's top-left
    /// corner; Type is one of "text", "barcode", "qr", "line", "rect" or "image".
    /// </summary>
    public class LabelElement
    {
        [JsonProperty("type")]
        [Category("Oge")]
        [DisplayName("Tur")]
        public string Type { get; set; } = "text";

        [JsonProperty("x")]
        [Category("Konum (mm)")]
        [DisplayName("X")]
        public double X { get; set; }

        [JsonProperty("y")]
        [Category("Konum (mm)")]
        [DisplayName("Y")]
        public double Y { get; set; }

        [JsonProperty("width")]
        [Category("Konum (mm)")]
        [DisplayName("Genislik")]
        public double Width { get; set; }

        [JsonProperty("height")]
        [Category("Konum (mm)")]
        [DisplayName("Yukseklik")]
        public double Height { get; set; }

        /// <summary>
        /// May hold {{name}} placeholders that are filled from the print data.
        /// </summary>
        [JsonProperty("text")]
        [Category("Metin")]
        [DisplayName("Metin")]
        [Description("{{alan}} yer tutuculari veriden doldurulur.")]
        public string Text { get; set; }

        /// <summary>
        /// Font size in points.
        /// </summary>
        [JsonProperty("fontSize")]
        [Category("Metin")]
        [DisplayName("Yazi boyutu (pt)")]
        public double FontSize { get; set; } = 10;

        /// <summary>
        /// Barcode or QR content; may hold {{name}} placeholders like Text.
        /// </summary>
        [JsonProperty("value")]
        [Category("Barkod")]
        [DisplayName("Deger")]
        [Description("{{alan}} yer tutuculari veriden doldurulur.")]
        public string Value { get; set; }

        [JsonProperty("format")]
        [Category("Barkod")]
        [DisplayName("Format")]
        [Description("Code128, EAN-13, EAN-8, Code39, Code93, ITF, UPC-A, UPC-E, Codabar, QR, DataMatrix, PDF417")]
        public string Format { get; set; }

        [JsonProperty("showText")]
        [Category("Barkod")]
        [DisplayName("Degeri yaz")]
        public bool ShowText { get; set; }

        /// <summary>
        /// Line and box outline width in millimetres.
        /// </summary>
        [JsonProperty("thickness")]
        [Category("Cizgi")]
        [DisplayName("Kalinlik (mm)")]
        public double Thickness { get; set; }

        /// <summary>
        /// Image file path or a base64 data: URI.
        /// </summary>
        [JsonProperty("src")]
        [Category("Resim")]
        [DisplayName("Kaynak")]
        [Description("Dosya yolu veya base64 data: URI.")]
        public string Src { get; set; }

        /// <summary>
        /// All members are values or strings, so a shallow copy is a separate element.
        /// </summary>
        public LabelElement Clone()
        {
            return (LabelElement)MemberwiseClone();
        }

        /// <summary>
        /// Shown in the designer's element list: the type and its text or value.
        /// </summary>
        public override string ToString()
        {
            string content = string.IsNullOrEmpty(Text) ? Value : Text;
            return string.IsNullOrEmpty(content) ? Type : Type + ": " + content;
        }
    }
}
