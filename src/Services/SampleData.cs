using System.Text.RegularExpressions;
using dalteno.Models;
using Newtonsoft.Json.Linq;

namespace dalteno.Services
{
    /// <summary>
    /// Onizleme ve test baskisi icin sablonun yer tutucularina ornek veri uretir.
    /// </summary>
    public static class SampleData
    {
        /// <summary>
        /// Twelve digits, so EAN-13, UPC-A and ITF can encode it as well as Code128 and QR.
        /// </summary>
        private const string SampleCode = "123456789012";

        /// <summary>
        /// One key per {{name}} in the elements: a barcode or QR value gets digits, a text gets
        /// the name itself.
        /// </summary>
        public static JObject For(LabelTemplate tpl)
        {
            var data = new JObject();
            if (tpl.Elements == null) return data;
            foreach (LabelElement el in tpl.Elements)
            {
                foreach (Match m in LabelRenderer.Placeholder.Matches(el.Value ?? string.Empty))
                    data[m.Groups[1].Value] = SampleCode;
                foreach (Match m in LabelRenderer.Placeholder.Matches(el.Text ?? string.Empty))
                    if (data[m.Groups[1].Value] == null) data[m.Groups[1].Value] = m.Groups[1].Value;
            }
            return data;
        }
    }
}
