// Stand-in for the learning-management server that the NorroTec client talks to: answers {http}/{instance}/api/{Controller}/{Method} and the web pages the client opens, on 127.0.0.1:<port>.
// Usage: dotnet run --project stubs/Server -- <port> [path of data.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StandInServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5099;
            string dataPath = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "data.json");
            string self = $"http://127.0.0.1:{port}";
            var store = Store.Load(dataPath, self);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Limits.MaxRequestBodySize = 64L * 1024 * 1024;
            });
            builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = 64L * 1024 * 1024);
            var app = builder.Build();
            var dispatcher = new Dispatcher(store);
            app.Map("/{**path}", (Func<HttpContext, Task>)dispatcher.Handle);
            Console.WriteLine($"Stand-in server listening on {self} (data: {dataPath})");
            app.Run();
            return 0;
        }
    }

    /// <summary>A reply: status, content type, body and extra headers.</summary>
    public class Reply
    {
        public int Status = 200; public string ContentType = "application/json; charset=utf-8"; public byte[] Body = Array.Empty<byte>();
        public Dictionary<string, string> Headers = new();

        static readonly JsonSerializerOptions KeepNulls = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions OmitNulls = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

        public static Reply Text(string text, string contentType = "application/json; charset=utf-8", int status = 200) => new() { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        /// <summary>JSON read by the client with System.Json + ValJson: every key written, null included.</summary>
        public static Reply Json(object o) => Text(JsonSerializer.Serialize(o, KeepNulls));
        /// <summary>JSON read by DataContractJsonSerializer: null members left out (date setters and value types reject null).</summary>
        public static Reply Dc(object o) => Text(JsonSerializer.Serialize(o, OmitNulls));
        /// <summary>A list; 404 ("no data") when it is empty.</summary>
        public static Reply List<T>(IEnumerable<T> items, bool dc = true)
        {
            var l = items.ToList();
            if (l.Count == 0) return NotFound();
            return dc ? Dc(l) : Json(l);
        }
        public static Reply Bool(bool b) => Text(b ? "true" : "false");
        public static Reply Int(long i) => Text(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static Reply Str(string s) => Text(JsonSerializer.Serialize(s ?? "", KeepNulls));
        public static Reply Null() => Text("null");
        public static Reply NotFound() => new() { Status = 404, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("no data") };
        public static Reply Unauthorized() => new() { Status = 401, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("ticket desconhecido ou expirado") };
        public static Reply BadRequest(string why) => new() { Status = 400, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(why) };
        public static Reply Html(string title, string body, int status = 200) =>
            Text($"<!DOCTYPE html><html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"><title>{(title ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")}</title></head><body>{body}</body></html>", "text/html; charset=utf-8", status);
        public static Reply Bytes(byte[] b, string contentType, string fileName = null)
        {
            var r = new Reply { ContentType = contentType, Body = b };
            if (fileName != null) r.Headers["Content-Disposition"] = $"attachment; filename=\"{fileName}\"";
            return r;
        }
        public static Reply Redirect(string url, string html)
        {
            var r = Html("Redirecionando", html, 302);
            r.Headers["Location"] = url;
            return r;
        }
    }

    /// <summary>One request: parameters (query, form, JSON body, multipart parts), the caller and the instance it came through.</summary>
    public class Ctx
    {
        public HttpContext Http; public Store S; public string Instance = ""; public UserState User; public Ticket Ticket;
        public Dictionary<string, string> Q = new(StringComparer.OrdinalIgnoreCase);
        public JsonNode Body;
        public List<(string Name, string FileName, byte[] Bytes)> Files = new();
        public string Method => Http.Request.Method;
        /// <summary>"/norrotec" when the call came through an instance, else "".</summary>
        public string InstPrefix => string.IsNullOrEmpty(Instance) ? "" : "/" + Instance;
        public string Base => S.Self + InstPrefix;

        public bool Has(string k) => Q.ContainsKey(k);
        public string Str(string k) => Q.TryGetValue(k, out var v) ? v : null;
        public int? Int(string k) => int.TryParse(Str(k), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : null;
        public long? Long(string k) => long.TryParse(Str(k), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : null;
        public bool? Bool(string k) => bool.TryParse(Str(k), out var b) ? b : null;
        public double? Dbl(string k)
        {
            var s = Str(k); if (string.IsNullOrEmpty(s)) return null;
            return double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;
        }
        /// <summary>Paging as the client sends it: 0-based page index and page size.</summary>
        public IEnumerable<T> Page<T>(IEnumerable<T> items, string indexKey, string countKey)
        {
            int index = Math.Max(0, Int(indexKey) ?? 0), count = Int(countKey) ?? 0;
            if (count <= 0) return items;
            return items.Skip(index * count).Take(count);
        }
        public string BodyStr(string k)
        {
            if (Body is JsonObject o) foreach (var kv in o) if (string.Equals(kv.Key, k, StringComparison.OrdinalIgnoreCase)) return kv.Value is JsonValue v ? v.ToString() : kv.Value?.ToJsonString();
            return null;
        }
    }

    public class Route
    {
        public Func<Ctx, Reply> Handler; public bool Anonymous; public string[] Verbs = { "GET" };
    }

    public class Dispatcher
    {
        readonly Store store;
        readonly Dictionary<string, Route> routes = new(StringComparer.OrdinalIgnoreCase);
        readonly Pages pages;

        public Dispatcher(Store s)
        {
            store = s;
            pages = new Pages(s);
            AccountApi.Register(this);
            CourseApi.Register(this);
            LibraryApi.Register(this);
            TrackApi.Register(this);
        }

        public void Get(string path, Func<Ctx, Reply> h, bool anonymous = false) => routes[path] = new Route { Handler = h, Anonymous = anonymous };
        public void Post(string path, Func<Ctx, Reply> h, bool anonymous = false) => routes[path] = new Route { Handler = h, Anonymous = anonymous, Verbs = new[] { "POST" } };
        public void Any(string path, Func<Ctx, Reply> h, bool anonymous = false) => routes[path] = new Route { Handler = h, Anonymous = anonymous, Verbs = new[] { "GET", "POST" } };

        /// <summary>Ticket from "Authorization: PerformaToken|ValberioToken &lt;ticket&gt;"; (present, value).</summary>
        public static (bool present, string value) HeaderTicket(HttpRequest r)
        {
            string h = r.Headers.Authorization.ToString();
            if (string.IsNullOrWhiteSpace(h)) return (false, null);
            var parts = h.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && (parts[0].Equals("PerformaToken", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("ValberioToken", StringComparison.OrdinalIgnoreCase)))
                return (true, parts[1].Trim());
            return (false, null);
        }

        public async Task Handle(HttpContext http)
        {
            Reply reply;
            try
            {
                var segs = (http.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
                int api = Array.FindIndex(segs, x => x.Equals("api", StringComparison.OrdinalIgnoreCase));
                if (api >= 0 && api <= 1 && segs.Length == api + 3)
                {
                    string inst = api == 1 ? segs[0] : "";
                    reply = inst != "" && !store.KnownInstance(inst) ? Reply.NotFound() : await Api(http, inst, segs[api + 1], segs[api + 2]);
                }
                else
                {
                    string inst = segs.Length > 0 && store.KnownInstance(segs[0]) ? segs[0] : "";
                    var rest = inst == "" ? segs : segs.Skip(1).ToArray();
                    var ctx = await Read(http, inst);
                    lock (store) reply = pages.Handle(ctx, rest);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{http.Request.Method} {http.Request.Path}{http.Request.QueryString}: {ex}");
                reply = Reply.Text("erro interno: " + ex.Message, "text/plain; charset=utf-8", 500);
            }
            http.Response.StatusCode = reply.Status;
            http.Response.ContentType = reply.ContentType;
            foreach (var kv in reply.Headers) http.Response.Headers[kv.Key] = kv.Value;
            http.Response.ContentLength = reply.Body.Length;
            if (!HttpMethods.IsHead(http.Request.Method)) await http.Response.Body.WriteAsync(reply.Body);
        }

        async Task<Reply> Api(HttpContext http, string inst, string controller, string method)
        {
            if (!routes.TryGetValue(controller + "/" + method, out var route)) return Reply.NotFound();
            if (!route.Verbs.Contains(http.Request.Method, StringComparer.OrdinalIgnoreCase)) return new Reply { Status = 405, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("method not allowed") };
            var ctx = await Read(http, inst);
            lock (store)
            {
                var (present, value) = HeaderTicket(http.Request);
                if (present)
                {
                    ctx.Ticket = store.ValidTicket(value);
                    if (ctx.Ticket == null) return Reply.Unauthorized();
                    ctx.User = store.Users[ctx.Ticket.UserId];
                }
                else if (!route.Anonymous) return Reply.Unauthorized();
                return route.Handler(ctx);
            }
        }

        async Task<Ctx> Read(HttpContext http, string inst)
        {
            var ctx = new Ctx { Http = http, Instance = inst, S = store };
            foreach (var kv in http.Request.Query) ctx.Q[kv.Key] = kv.Value.ToString();
            var ct = http.Request.ContentType ?? "";
            if (http.Request.HasFormContentType)
            {
                var form = await http.Request.ReadFormAsync();
                foreach (var kv in form) ctx.Q[kv.Key] = kv.Value.ToString();
                foreach (var f in form.Files)
                {
                    using var ms = new MemoryStream();
                    await f.CopyToAsync(ms);
                    ctx.Files.Add((f.Name, f.FileName, ms.ToArray()));
                }
            }
            else if (ct.Contains("json", StringComparison.OrdinalIgnoreCase))
            {
                using var sr = new StreamReader(http.Request.Body, Encoding.UTF8);
                var text = await sr.ReadToEndAsync();
                try { ctx.Body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); } catch (JsonException) { ctx.Body = null; }
            }
            return ctx;
        }

        public Store Store => store;
    }
}
