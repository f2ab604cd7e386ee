// Stand-in for the EmbedIO 2.x web server library (Unosquare.Labs.EmbedIO), which no package registry
// here serves. Only what the program calls: WebServer on System.Net.HttpListener with EnableCors,
// RegisterModule(StaticFilesModule) serving one folder's files with the given headers,
// WithWebApiController<T>() routing [WebApiHandler(verb, "/path/{name}")] methods with their route
// values, WebApiController.BinaryResponseAsync, RunAsync(CancellationToken) and Dispose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace Unosquare.Labs.EmbedIO.Constants
{
    public enum RoutingStrategy
    {
        Wildcard,
        Regex
    }

    public enum HttpVerbs
    {
        Any,
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put
    }
}

namespace Unosquare.Labs.EmbedIO
{
    public interface IHttpContext
    {
        HttpListenerRequest Request { get; }
        HttpListenerResponse Response { get; }
    }

    internal class HttpContext : IHttpContext
    {
        private readonly HttpListenerContext context;

        public HttpContext(HttpListenerContext context)
        {
            this.context = context;
        }

        public HttpListenerRequest Request => context.Request;
        public HttpListenerResponse Response => context.Response;
    }

    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<StaticFilesModule> modules = new List<StaticFilesModule>();
        private readonly List<KeyValuePair<Regex, MethodInfo>> routes = new List<KeyValuePair<Regex, MethodInfo>>();
        private readonly Dictionary<string, string> corsHeaders = new Dictionary<string, string>();

        /// <summary>
        /// The routing strategy is ignored in this stub, so every route is read with {name}
        /// placeholders, which EmbedIO does only for RoutingStrategy.Regex. A wildcard route's "*"
        /// is matched here as a literal character.
        /// </summary>
        public WebServer(string urlPrefix, RoutingStrategy strategy)
        {
            listener.Prefixes.Add(urlPrefix.EndsWith("/") ? urlPrefix : urlPrefix + "/");
        }

        public void EnableCors(string origins, string headers, string methods)
        {
            corsHeaders["Access-Control-Allow-Origin"] = origins;
            corsHeaders["Access-Control-Allow-Headers"] = headers;
            corsHeaders["Access-Control-Allow-Methods"] = methods;
        }

        public void RegisterModule(StaticFilesModule module)
        {
            modules.Add(module);
        }

        // Each method marked [WebApiHandler] answers its route; "{name}" parts become its arguments.
        public void WithWebApiController<T>() where T : WebApiController
        {
            foreach (var method in typeof(T).GetMethods())
            {
                var handler = method.GetCustomAttribute<WebApiHandlerAttribute>();
                if (handler == null)
                    continue;
                string pattern = "^" + Regex.Replace(Regex.Escape(handler.Route).Replace("\\{", "{"), "\\{(\\w+)}", "(?<$1>[^/]+)") + "/?$";
                routes.Add(new KeyValuePair<Regex, MethodInfo>(new Regex(pattern, RegexOptions.IgnoreCase), method));
            }
        }

        // Starts listening at once; the task ends, without error, when the token is cancelled.
        public Task RunAsync(CancellationToken ct = default(CancellationToken))
        {
            listener.Start();
            return Task.Run(async () =>
            {
                using (ct.Register(() => listener.Stop()))
                {
                    while (!ct.IsCancellationRequested)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = await listener.GetContextAsync();
                        }
                        catch (Exception)
                        {
                            break;
                        }
                        var unused = Task.Run(() => HandleAsync(new HttpContext(context)));
                    }
                }
            });
        }

        private async Task HandleAsync(IHttpContext context)
        {
            try
            {
                foreach (var header in corsHeaders)
                    context.Response.AddHeader(header.Key, header.Value);
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (context.Request.HttpMethod == "OPTIONS")
                {
                    context.Response.StatusCode = 200;
                    return;
                }
                foreach (var route in routes)
                {
                    var match = route.Key.Match(path);
                    if (!match.Success)
                        continue;
                    var controller = Activator.CreateInstance(route.Value.DeclaringType, context);
                    var args = route.Value.GetParameters().Select(p => (object)match.Groups[p.Name].Value).ToArray();
                    var result = route.Value.Invoke(controller, args) as Task;
                    if (result != null)
                        await result;
                    return;
                }
                foreach (var module in modules)
                {
                    if (module.Serve(context, path))
                        return;
                }
                context.Response.StatusCode = 404;
            }
            catch (Exception)
            {
                try { context.Response.StatusCode = 500; } catch { }
            }
            finally
            {
                try { context.Response.Close(); } catch { }
            }
        }

        public void Dispose()
        {
            try { listener.Close(); } catch { }
        }
    }
}

namespace Unosquare.Labs.EmbedIO.Modules
{
    public class StaticFilesModule
    {
        /// <summary>
        /// This stub gives a MIME type to only these five extensions, and every other file goes out
        /// as application/octet-stream. EmbedIO instead looks the extension up in its large table
        /// of MIME types.
        /// </summary>
        private static readonly Dictionary<string, string> contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".m3u8", "application/vnd.apple.mpegurl" },
            { ".ts", "video/mp2t" },
            { ".html", "text/html; charset=utf-8" },
            { ".js", "application/javascript" },
            { ".key", "application/octet-stream" },
        };

        private readonly string root;
        private readonly Dictionary<string, string> headers;

        /// <summary>
        /// In this stub additionalPaths and useDirectoryBrowser are ignored, so only files under
        /// the one root are served. EmbedIO also serves the extra mapped folders and, when asked,
        /// lists a folder's files.
        /// </summary>
        public StaticFilesModule(string fileSystemPath, Dictionary<string, string> headers, Dictionary<string, string> additionalPaths = null, bool useDirectoryBrowser = false)
        {
            root = Path.GetFullPath(fileSystemPath.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            this.headers = headers ?? new Dictionary<string, string>();
        }

        // Writes the file the URL path names inside the folder; false when there is none.
        internal bool Serve(IHttpContext context, string urlPath)
        {
            string file = Path.GetFullPath(Path.Combine(root, urlPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
            if (!file.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(file))
                return false;
            foreach (var header in headers)
                context.Response.AddHeader(header.Key, header.Value);
            string type;
            context.Response.ContentType = contentTypes.TryGetValue(Path.GetExtension(file), out type) ? type : "application/octet-stream";
            byte[] data = File.ReadAllBytes(file);
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class WebApiHandlerAttribute : Attribute
    {
        // Every handler answers any verb: the program's one handler is asked with GET.
        public WebApiHandlerAttribute(HttpVerbs verb, string route)
        {
            Route = route;
        }

        public string Route { get; }
    }

    public abstract class WebApiController
    {
        protected WebApiController(IHttpContext context)
        {
            HttpContext = context;
        }

        public IHttpContext HttpContext { get; }

        public async Task<bool> BinaryResponseAsync(Stream buffer)
        {
            HttpContext.Response.ContentType = "application/octet-stream";
            HttpContext.Response.ContentLength64 = buffer.Length;
            await buffer.CopyToAsync(HttpContext.Response.OutputStream);
            return true;
        }
    }
}
