/*
 * Request bodies for printing and previewing, read with Newtonsoft.Json: a template given by name
 * or as an inline object, plus data as a JObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dalteno.Models
{
    public class PrintRequest
    {
        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("templateObject")]
        public LabelTemplate TemplateObject { get; set; }

        [JsonProperty("printer")]
        public string Printer { get; set; }

        /// <summary>
        /// Stays 1 when the JSON omits copies.
        /// </summary>
        [JsonProperty("copies")]
        public int Copies { get; set; } = 1;

        [JsonProperty("data")]
        public JObject Data { get; set; }

        /// <summary>
        /// A list of data objects that sits alongside the single Data object.
        /// </summary>
        [JsonProperty("items")]
        public List<JObject> Items { get; set; }
    }

    public class PreviewRequest
    {
        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("templateObject")]
        public LabelTemplate TemplateObject { get; set; }

        [JsonProperty("data")]
        public JObject Data { get; set; }
    }
}
