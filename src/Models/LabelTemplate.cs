/*
 * Holds a label definition that Newtonsoft.Json reads and writes under lowercase names. Its
 * Category, DisplayName and Browsable attributes shape how a property grid shows it. Sizes are in
 * millimetres, and the defaults describe a 50x30 mm label at 203 dpi.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace dalteno.Models
{
    public class LabelTemplate
    {
        [JsonProperty("id")]
        [Category("Sablon")]
        [DisplayName("Kimlik (id)")]
        [Description("Dosya adi olarak kullanilir. Bosluksuz/kisa olmali.")]
        public string Id { get; set; }

        [JsonProperty("name")]
        [Category("Sablon")]
        [DisplayName("Ad")]
        public string Name { get; set; }

        [JsonProperty("width")]
        [Category("Kagit (mm)")]
        [DisplayName("Genislik")]
        public double Width { get; set; } = 50;

        [JsonProperty("height")]
        [Category("Kagit (mm)")]
        [DisplayName("Yukseklik")]
        public double Height { get; set; } = 30;

        [JsonProperty("marginX")]
        [Category("Kagit (mm)")]
        [DisplayName("Kenar X")]
        public double MarginX { get; set; } = 0;

        [JsonProperty("marginY")]
        [Category("Kagit (mm)")]
        [DisplayName("Kenar Y")]
        public double MarginY { get; set; } = 0;

        [JsonProperty("unit")]
        [Browsable(false)]
        public string Unit { get; set; } = "mm";

        [JsonProperty("dpi")]
        [Category("Kagit (mm)")]
        [DisplayName("DPI")]
        [Description("Cozunurluk. Termal etiket yazicilari icin tipik: 203.")]
        public int Dpi { get; set; } = 203;

        [JsonProperty("elements")]
        [Browsable(false)]
        public List<LabelElement> Elements { get; set; } = new List<LabelElement>();

        [JsonIgnore]
        [Browsable(false)]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Id : Name;
    }
}
