using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using dalteno.Models;
using dalteno.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using ZXing;
using static dalteno.Tests.TestSupport;

namespace dalteno.Tests
{
    /// <summary>
    /// The HTTP API on a free loopback port, with templates in a temp folder.
    /// </summary>
    public class HttpApiTests : IDisposable
    {
        private const string Queue = "Etiket-PDF";
        private readonly TemplateStore _store = new TemplateStore(Path.Combine(TempDir(), "Templates"));
        private readonly HttpServer _server;
        private readonly string _url;

        private const string LabelJson = @"{""id"":""urun"",""name"":""Urun"",""width"":60,""height"":40,""dpi"":203,""elements"":[
            {""type"":""text"",""x"":2,""y"":1,""width"":56,""height"":6,""text"":""Ad: {{ad}}"",""fontSize"":10},
            {""type"":""barcode"",""x"":2,""y"":8,""width"":56,""height"":12,""format"":""Code128"",""value"":""{{kod}}"",""showText"":true},
            {""type"":""qr"",""x"":2,""y"":21,""width"":18,""height"":18,""value"":""{{qr}}""}]}";

        public HttpApiTests()
        {
            _server = new HttpServer(new AppSettings { Port = FreePort() }, _store);
            _server.Start();
            _url = "http://127.0.0.1:" + _server.Port;
        }

        public void Dispose()
        {
            _server.Stop();
        }

        [Fact]
        public void StatusAndPrintersNameTheQueueAndDefault()
        {
            JObject status = JObject.Parse(Send("GET", _url + "/").Text);
            Assert.True((bool)status["running"]);
            Assert.Equal(_server.Port, (int)status["port"]);
            Assert.Equal(Queue, (string)JObject.Parse(Send("GET", _url + "/status").Text)["defaultPrinter"]);

            JObject printers = JObject.Parse(Send("GET", _url + "/printers").Text);
            Assert.Contains(Queue, printers["printers"].Select(p => (string)p));
            Assert.Equal(Queue, (string)printers["default"]);
        }

        [Fact]
        public void TemplatesAreStoredListedReplacedAndDeleted()
        {
            int changes = 0;
            _server.TemplatesChanged += () => Interlocked.Increment(ref changes);

            Assert.Equal(200, Send("POST", _url + "/templates", LabelJson).Status);
            JArray list = (JArray)JObject.Parse(Send("GET", _url + "/templates").Text)["templates"];
            Assert.Equal("urun", (string)list.Single()["id"]);
            Assert.Equal(3, (int)list.Single()["elements"]);

            JObject got = JObject.Parse(Send("GET", _url + "/templates/urun").Text);
            Assert.Equal("{{kod}}", (string)got["elements"][1]["value"]);
            Assert.True((bool)got["elements"][1]["showText"]);

            // PUT takes the id from the path, not from the body.
            Assert.Equal(200, Send("PUT", _url + "/templates/kopya", LabelJson).Status);
            Assert.Equal(new[] { "kopya", "urun" }, _store.List().Select(t => t.Id));

            Assert.Equal(200, Send("DELETE", _url + "/templates/urun").Status);
            Assert.Equal(404, Send("GET", _url + "/templates/urun").Status);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void RequestErrorsAnswerWithTheirStatus()
        {
            Assert.Equal(400, Send("POST", _url + "/templates", "{bad").Status);
            Assert.Equal(400, Send("POST", _url + "/templates", @"{""name"":""no id""}").Status);
            Assert.Equal(404, Send("DELETE", _url + "/templates/none").Status);
            Assert.Equal(404, Send("GET", _url + "/nothing").Status);
            Assert.Equal(400, Send("POST", _url + "/preview", @"{""template"":""none""}").Status);
            Assert.Equal(400, Send("POST", _url + "/print", @"{""data"":{}}").Status);

            Response options = Send("OPTIONS", _url + "/print");
            Assert.Equal(204, options.Status);
            Assert.Equal("*", options.Headers["Access-Control-Allow-Origin"]);
            Assert.Contains("POST", options.Headers["Access-Control-Allow-Methods"]);
        }

        [Fact]
        public void PreviewDrawsTheDataIntoAPngOfTheLabelSize()
        {
            _store.Save(Newtonsoft.Json.JsonConvert.DeserializeObject<LabelTemplate>(LabelJson));
            Response resp = Send("POST", _url + "/preview", @"{""template"":""urun"",""data"":{""ad"":""Elma"",""kod"":""KOD-42"",""qr"":""https://ornek/42""}}");

            Assert.Equal("image/png", resp.Headers["Content-Type"]);
            using (var bmp = new Bitmap(new MemoryStream(resp.Body)))
            {
                Assert.Equal(new Size(480, 320), bmp.Size);
                var reader = new BarcodeReader { Options = { TryHarder = true } };
                Assert.Equal("KOD-42", reader.Decode(Crop(bmp, 0, 60, 480, 90)).Text);
                Result qr = reader.Decode(Crop(bmp, 0, 160, 170, 160));
                Assert.Equal(BarcodeFormat.QR_CODE, qr.BarcodeFormat);
                Assert.Equal("https://ornek/42", qr.Text);
            }
        }

        [Fact]
        public void SampleDataHasAKeyForEachPlaceholder()
        {
            JObject sample = SampleData.For(Newtonsoft.Json.JsonConvert.DeserializeObject<LabelTemplate>(LabelJson));

            Assert.Equal(new[] { "ad", "kod", "qr" }, sample.Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("ad", (string)sample["ad"]);
            Assert.Matches("^[0-9]{12}$", (string)sample["kod"]);
        }

        [Fact]
        public void PrintSendsEachRecordCopiesTimesToTheQueue()
        {
            string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            var before = new HashSet<string>(Directory.Exists(pdfFolder) ? Directory.GetFiles(pdfFolder) : new string[0]);

            Response resp = Send("POST", _url + "/print", @"{""templateObject"":" + LabelJson + @",""printer"":""" + Queue + @""",""copies"":2,
                ""items"":[{""ad"":""A"",""kod"":""1""},{""ad"":""B"",""kod"":""2""}]}");
            Assert.Equal(200, resp.Status);
            Assert.Equal(4, (int)JObject.Parse(resp.Text)["copies"]);

            // cups-pdf writes the job into $HOME/PDF (see .ci/run); wait until all pages are in.
            int pages = 0;
            for (int i = 0; i < 300 && pages != 4; i++)
            {
                Thread.Sleep(100);
                string pdf = Directory.Exists(pdfFolder) ? Directory.GetFiles(pdfFolder).FirstOrDefault(f => !before.Contains(f)) : null;
                if (pdf != null) pages = Regex.Matches(File.ReadAllText(pdf), @"/Type\s*/Page(?![a-zA-Z])").Count;
            }
            Assert.Equal(4, pages);
        }

        [Fact]
        public void PrintToAPrinterThatIsNotInstalledFails()
        {
            Response resp = Send("POST", _url + "/print", @"{""templateObject"":" + LabelJson + @",""printer"":""Yok-Yazici""}");

            Assert.Equal(500, resp.Status);
            Assert.Contains("Yok-Yazici", resp.Text);
        }

        private static Bitmap Crop(Bitmap bmp, int x, int y, int w, int h)
        {
            return bmp.Clone(new Rectangle(x, y, w, h), bmp.PixelFormat);
        }
    }
}
