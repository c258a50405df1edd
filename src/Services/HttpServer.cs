/*
 * Serves a small JSON and PNG HTTP API on the loopback address for listing, editing, previewing
 * and printing label templates. Start opens a TcpListener on the port from AppSettings and runs
 * AcceptLoop on a background thread. Each accepted connection goes to a thread-pool task, which
 * parses one request, routes it by method and path, writes one response with Connection: close and
 * disposes the socket. Handlers share the TemplateStore and settings, raise TemplatesChanged after
 * saves and deletes, and report through the Log event. Print jobs are serialized by a lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using dalteno.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dalteno.Services
{
    /// <summary>
    /// Yerel HTTP/1.1 mini-sunucu (yalnizca loopback arayuzunu dinler).
    /// Endpoint'ler:
    ///   GET    /status              JSON servis durumu
    ///   GET    /printers            JSON sistem yazicilari ve varsayilan yazici
    ///   GET    /templates           JSON sablon listesi
    ///   GET    /templates/{id}      tek sablon
    ///   POST   /templates           govdeyi LabelTemplate olarak kaydeder (id govdeden alinir)
    ///   PUT    /templates/{id}      govdeyi LabelTemplate olarak verilen id ile kaydeder
    ///   DELETE /templates/{id}      sablonu sil
    ///   POST   /preview             PreviewRequest -> image/png
    ///   POST   /print               PrintRequest -> baski sonucu JSON
    /// </summary>
    public class HttpServer
    {
        /// <summary>
        /// Copied from settings on each Start, so a changed port takes effect only after Stop and
        /// Start.
        /// </summary>
        public int Port { get; private set; }
        public bool IsRunning { get { return _running; } }

        /// <summary>
        /// Invoked on whatever thread calls WriteLog, which for request messages is a thread-pool
        /// task rather than the thread that called Start.
        /// </summary>
        public event Action<string> Log;
        public event Action TemplatesChanged;

        private readonly AppSettings _settings;
        private readonly TemplateStore _templates;

        private TcpListener _listener;
        private Thread _acceptThread;
        /// <summary>
        /// Volatile so the accept thread sees the write made by Stop without other synchronization.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// Lets only one PrinterService.Print call run at a time, even though requests are handled
        /// concurrently.
        /// </summary>
        private readonly object _printLock = new object();

        public HttpServer(AppSettings settings, TemplateStore templates)
        {
            _settings = settings;
            _templates = templates;
        }

        public void Start()
        {
            // A second Start is a no-op. A port already in use makes _listener.Start throw before
            // _running is set, so the server stays stopped.
            if (_running) return;

            Port = _settings.Port;

            // Yalnizca loopback arayuzu dinlenir.
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            _running = true;

            // A background thread does not keep the process alive after the main form closes.
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "EtiketHttpAccept" };
            _acceptThread.Start();

            WriteLog($"Servis baslatildi: http://localhost:{Port}/");
        }

        public void Stop()
        {
            if (!_running) return;
            // Clearing _running and then stopping the listener makes the blocking AcceptTcpClient
            // throw, which ends AcceptLoop; requests already being handled run to completion.
            _running = false;
            try { _listener?.Stop(); } catch { }
            _listener = null;
            WriteLog("Servis durduruldu.");
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch
                {
                    // Any accept failure, including the one caused by Stop, ends the loop, and
                    // only a new Start creates another accept thread.
                    break;
                }

                // The task is not awaited, so the loop goes straight back to accepting;
                // HandleClient disposes the client.
                Task.Run(() => HandleClient(client));
            }
        }

        private void HandleClient(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var request = ReadRequest(stream);
                    if (request == null) return;

                    // Preflight requests, in any letter case since the method was upper-cased, get
                    // an empty 204 carrying the CORS headers written by WriteResponse.
                    if (request.Method == "OPTIONS")
                    {
                        WriteResponse(stream, 204, "No Content", new byte[0], "text/plain");
                        return;
                    }

                    Route(stream, request);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Istek hatasi: " + ex.Message);
            }
        }

        // ---------- Router ----------

        private void Route(NetworkStream stream, HttpRequest req)
        {
            // The route key ignores trailing slashes and case, so '/Status/' matches '/status',
            // and an empty path or '/' is treated as the status request.
            string path = req.Path.TrimEnd('/').ToLowerInvariant();
            if (path == string.Empty) path = "/status";

            try
            {
                if (req.Method == "GET" && path == "/status") { HandleStatus(stream); return; }
                if (req.Method == "GET" && path == "/printers") { HandlePrinters(stream); return; }
                if (req.Method == "GET" && path == "/templates") { HandleTemplates(stream); return; }
                if (req.Method == "POST" && path == "/preview") { HandlePreview(stream, req); return; }
                if (req.Method == "POST" && path == "/print") { HandlePrint(stream, req); return; }

                // sablon CRUD: /templates/{id}
                if (path.StartsWith("/templates/", StringComparison.Ordinal))
                {
                    // The id is cut from the original, case-preserved path and URL-decoded, e.g.
                    // '/templates/My%20Label/' gives 'My Label'. Methods other than GET, PUT and
                    // DELETE fall through to the 404 below.
                    string id = Uri.UnescapeDataString(req.Path.TrimEnd('/').Substring("/templates/".Length));
                    if (req.Method == "GET") { HandleGetTemplate(stream, id); return; }
                    if (req.Method == "PUT") { HandleSaveTemplate(stream, req, id); return; }
                    if (req.Method == "DELETE") { HandleDeleteTemplate(stream, id); return; }
                }

                // POST /templates: id govdeden alinir
                if (req.Method == "POST" && path == "/templates") { HandleSaveTemplate(stream, req, null); return; }

                // Reached by unknown paths and by known paths used with an unsupported method,
                // e.g. DELETE /status.
                WriteJson(stream, 404, new Dictionary<string, object> { { "ok", false }, { "error", "Bulunamadi: " + req.Path } });
            }
            catch (Exception ex)
            {
                // Exceptions from handlers, such as malformed JSON in a preview or print body,
                // become a 500 carrying the exception message.
                WriteLog("Hata (" + path + "): " + ex.Message);
                WriteJson(stream, 500, new Dictionary<string, object> { { "ok", false }, { "error", ex.Message } });
            }
        }

        // ---------- Handlers ----------

        private void HandleStatus(NetworkStream stream)
        {
            // defaultPrinter reports the configured printer when one is set, otherwise the system
            // default from PrinterService.
            WriteJson(stream, 200, new Dictionary<string, object>
            {
                { "ok", true },
                { "service", "ix-etiket-dev" },
                { "running", true },
                { "port", Port },
                { "printers", PrinterService.GetPrinters().Count },
                { "templates", _templates.List().Count },
                { "defaultPrinter", string.IsNullOrWhiteSpace(_settings.DefaultPrinter) ? PrinterService.GetDefaultPrinter() : _settings.DefaultPrinter }
            });
        }

        private void HandlePrinters(NetworkStream stream)
        {
            WriteJson(stream, 200, new Dictionary<string, object>
            {
                { "ok", true },
                { "default", PrinterService.GetDefaultPrinter() },
                { "printers", PrinterService.GetPrinters() }
            });
        }

        private void HandleTemplates(NetworkStream stream)
        {
            // Returns summaries only, with an element count instead of the elements; a template
            // whose Elements is null counts as 0.
            var list = _templates.List().Select(t => new { id = t.Id, displayName = t.DisplayName, width = t.Width, height = t.Height, dpi = t.Dpi, elements = t.Elements?.Count ?? 0 });
            WriteJson(stream, 200, new Dictionary<string, object> { { "ok", true }, { "templates", list } });
        }

        private void HandleGetTemplate(NetworkStream stream, string id)
        {
            var tpl = _templates.Get(id);
            if (tpl == null)
            {
                WriteJson(stream, 404, new Dictionary<string, object> { { "ok", false }, { "error", "Sablon bulunamadi: " + id } });
                return;
            }
            // The whole stored template is serialized indented, without the ok wrapper that the
            // other responses use.
            WriteRawJson(stream, 200, JsonConvert.SerializeObject(tpl, Formatting.Indented));
        }

        private void HandleSaveTemplate(NetworkStream stream, HttpRequest req, string idFromPath)
        {
            LabelTemplate tpl;
            try
            {
                tpl = JsonConvert.DeserializeObject<LabelTemplate>(req.Body ?? "{}");
            }
            catch (Exception ex)
            {
                WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Gecersiz JSON: " + ex.Message } });
                return;
            }
            if (tpl == null)
            {
                WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Bos govde." } });
                return;
            }

            // A path id (PUT) overrides the body's id, while POST keeps the body's id. SanitizeId
            // then replaces characters that are invalid in file names, e.g. 'a/b' becomes 'a-b'. A
            // blank result is rejected with 400.
            if (!string.IsNullOrWhiteSpace(idFromPath)) tpl.Id = idFromPath;
            tpl.Id = SanitizeId(tpl.Id);
            if (string.IsNullOrWhiteSpace(tpl.Id))
            {
                WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Sablon kimligi (id) zorunludur." } });
                return;
            }

            // Null elements become an empty list, so both the saved template and the log count
            // below always have a list.
            if (tpl.Elements == null)
                tpl.Elements = new List<LabelElement>();

            _templates.Save(tpl);
            WriteLog(String.Format("Web sablon kaydedildi: {0} ({1} oge)", tpl.Id, tpl.Elements.Count));
            // Listeners are notified after the store call returns and before the response is
            // written.
            TemplatesChanged?.Invoke();
            WriteJson(stream, 200, new Dictionary<string, object> { { "ok", true }, { "id", tpl.Id } });
        }

        private void HandleDeleteTemplate(NetworkStream stream, string id)
        {
            id = SanitizeId(id);
            // The id is sanitized the same way as on save, so a decoded path id maps to the same
            // stored name.
            if (string.IsNullOrWhiteSpace(id)) { WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Gecersiz id." } }); return; }
            if (!_templates.Exists(id)) { WriteJson(stream, 404, new Dictionary<string, object> { { "ok", false }, { "error", "Sablon bulunamadi: " + id } }); return; }
            _templates.Delete(id);
            WriteLog("Web sablon silindi: " + id);
            TemplatesChanged?.Invoke();
            WriteJson(stream, 200, new Dictionary<string, object> { { "ok", true }, { "id", id } });
        }

        private static string SanitizeId(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            // Each character listed by Path.GetInvalidFileNameChars becomes '-', then outer
            // whitespace is trimmed. Null or whitespace input returns null, which callers treat as
            // a missing id.
            foreach (char c in Path.GetInvalidFileNameChars())
                id = id.Replace(c, '-');
            return id.Trim();
        }

        /// <summary>
        /// POST /preview — sablonu verilen veriyle render eder ve image/png dondurur.
        /// </summary>
        private void HandlePreview(NetworkStream stream, HttpRequest req)
        {
            // A missing body is parsed as '{}', leaving every PreviewRequest field at its default.
            var body = JsonConvert.DeserializeObject<PreviewRequest>(req.Body ?? "{}");

            // An inline TemplateObject takes precedence over the Template id; when the store
            // lookup also returns null, the response is 400.
            var tpl = ResolveTemplate(body.TemplateObject, body.Template);
            if (tpl == null)
            {
                WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Sablon bulunamadi." } });
                return;
            }

            // The bitmap is PNG-encoded into memory first, so Content-Length is known before the
            // headers are written.
            using (Bitmap bmp = LabelRenderer.Render(tpl, body.Data))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                WriteResponse(stream, 200, "OK", ms.ToArray(), "image/png");
            }
        }

        /// <summary>
        /// POST /print — sablonu tek veri (data) veya birden cok kayit (items) icin yaziciya gonderir.
        /// Yazici belirtilmezse ayarlardaki varsayilan yazici kullanilir.
        /// </summary>
        private void HandlePrint(NetworkStream stream, HttpRequest req)
        {
            var body = JsonConvert.DeserializeObject<PrintRequest>(req.Body ?? "{}");

            var tpl = ResolveTemplate(body.TemplateObject, body.Template);
            if (tpl == null)
            {
                WriteJson(stream, 400, new Dictionary<string, object> { { "ok", false }, { "error", "Sablon bulunamadi: " + body.Template } });
                return;
            }

            var datas = new List<JObject>();
            // A non-empty items array gives one entry per item. Otherwise the single data object
            // is used, even when null, so at least one entry is always passed.
            if (body.Items != null && body.Items.Count > 0)
                datas.AddRange(body.Items);
            else
                datas.Add(body.Data);

            // The request's printer wins over the configured default; if both are blank the blank
            // name is passed on, and the log line marks it as the default.
            string printer = !string.IsNullOrWhiteSpace(body.Printer) ? body.Printer : _settings.DefaultPrinter;
            int printed;
            // Concurrent print requests wait here, so jobs reach PrinterService one at a time.
            lock (_printLock)
            {
                // The returned count is what the response reports as copies; the last two
                // arguments are fixed at false and null for HTTP prints.
                printed = PrinterService.Print(tpl, datas, printer, body.Copies, false, null);
            }

            WriteLog(string.Format("Baski: '{0}' x{1} -> {2}", tpl.DisplayName, printed, string.IsNullOrWhiteSpace(printer) ? "(varsayilan)" : printer));
            WriteJson(stream, 200, new Dictionary<string, object>
            {
                { "ok", true },
                { "copies", printed },
                { "template", tpl.Id },
                { "printer", printer }
            });
        }

        private LabelTemplate ResolveTemplate(LabelTemplate inline, string id)
        {
            if (inline != null) return inline;
            return _templates.Get(id);
        }

        // ---------- HTTP/1.1 parsing & response ----------

        private class HttpRequest
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
        }

        /// <summary>
        /// Reads exactly one request. It takes bytes one at a time up to the blank line that ends
        /// the headers, then reads method and target from the request line and the body length from
        /// Content-Length. Returns null when the connection closes before any byte arrives or the
        /// request line has fewer than two space-separated parts.
        /// </summary>
        private static HttpRequest ReadRequest(NetworkStream stream)
        {

            // Baslik bolumu: bos satira (\r\n\r\n) kadar oku.
            var headerBytes = new List<byte>(1024);
            int matched = 0;
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                headerBytes.Add((byte)b);
                // matched counts how much of CR LF CR LF has been seen, and a CR that breaks the
                // sequence restarts it at 1, e.g. CR LF CR CR LF CR LF still ends the headers.
                if (matched == 0 && b == '\r') matched = 1;
                else if (matched == 1 && b == '\n') matched = 2;
                else if (matched == 2 && b == '\r') matched = 3;
                else if (matched == 3 && b == '\n') matched = 4;
                else matched = (b == '\r') ? 1 : 0;
                if (matched == 4) break;
            }
            if (headerBytes.Count == 0) return null;

            // Headers are decoded as ASCII and split on CR LF; the trailing empty lines are
            // skipped in the header loop below.
            string headerText = Encoding.ASCII.GetString(headerBytes.ToArray());
            string[] lines = headerText.Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (lines.Length == 0) return null;

            string[] start = lines[0].Split(' ');
            if (start.Length < 2) return null;

            var req = new HttpRequest { Method = start[0].ToUpperInvariant() };
            string target = start[1];
            // The query is split off, so '/status?x=1' routes as '/status'.
            int q = target.IndexOf('?');
            if (q >= 0) { req.Path = target.Substring(0, q); req.Query = target.Substring(q + 1); }
            else { req.Path = target; req.Query = string.Empty; }

            int contentLength = 0;
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line)) continue;
                int colon = line.IndexOf(':');
                // Lines without a colon, or starting with one, are ignored. Only Content-Length is
                // read, and a later copy of it overwrites an earlier one. An unparsable value
                // leaves 0, so no body is read.
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                string val = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    int.TryParse(val, out contentLength);
                }
            }

            if (contentLength > 0)
            {
                var body = new byte[contentLength];
                int total = 0;
                // Read may return fewer bytes than asked, so the loop continues until the declared
                // length is reached; if the peer closes early, only the bytes received are decoded
                // as UTF-8.
                while (total < contentLength)
                {
                    int r = stream.Read(body, total, contentLength - total);
                    if (r <= 0) break;
                    total += r;
                }
                req.Body = Encoding.UTF8.GetString(body, 0, total);
            }

            return req;
        }

        /// <summary>
        /// Uses Newtonsoft's default settings, so dictionaries and anonymous types become plain
        /// JSON objects.
        /// </summary>
        private void WriteJson(NetworkStream stream, int status, object payload)
        {
            string json = JsonConvert.SerializeObject(payload);
            byte[] body = Encoding.UTF8.GetBytes(json);
            WriteResponse(stream, status, StatusText(status), body, "application/json; charset=utf-8");
        }

        private void WriteRawJson(NetworkStream stream, int status, string json)
        {
            // A null string is sent as the JSON literal null.
            byte[] body = Encoding.UTF8.GetBytes(json ?? "null");
            WriteResponse(stream, status, StatusText(status), body, "application/json; charset=utf-8");
        }

        /// <summary>
        /// Content-Length is the byte length of the already-encoded body, not a character count.
        /// Every response closes the connection, which matches the single request read per socket.
        /// </summary>
        private static void WriteResponse(NetworkStream stream, int status, string statusText, byte[] body, string contentType)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(status).Append(' ').Append(statusText).Append("\r\n");
            sb.Append("Content-Type: ").Append(contentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            sb.Append("Access-Control-Allow-Origin: *\r\n");
            sb.Append("Access-Control-Allow-Methods: GET, POST, PUT, DELETE, OPTIONS\r\n");
            sb.Append("Access-Control-Allow-Headers: Content-Type\r\n");
            sb.Append("Cache-Control: no-store\r\n");
            sb.Append("Connection: close\r\n");
            sb.Append("\r\n");

            byte[] headerBytes = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (body.Length > 0) stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        /// <summary>
        /// Codes not listed here fall back to 'OK' as their reason text.
        /// </summary>
        private static string StatusText(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                default: return "OK";
            }
        }

        private void WriteLog(string message)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = Log;
            if (handler != null) handler(message);
        }
    }
}
