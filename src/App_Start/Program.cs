/*
 * Hosts the Web API outside IIS. Main builds an HttpConfiguration through WebApiConfig.Register,
 * wraps it in an HttpServer behind an HttpMessageInvoker, and accepts requests from an
 * HttpListener in an endless loop. Each accepted context goes to ServeAsync on a thread-pool task,
 * so the loop can wait for the next request while earlier ones are still being served. ServeAsync
 * copies the listener request into an HttpRequestMessage and runs it through the in-process
 * pipeline with the shared invoker. It then copies the status, headers and body back to the
 * listener response and closes that response on every path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia
{
    /// <summary>
    /// Serves the API: WebApiConfig's routes in an HttpServer, fed by an HttpListener on the prefix
    /// given on the command line (for example http://127.0.0.1:5000/).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the server listens on local port 5000 only.
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5000/";
            if (!prefix.EndsWith("/"))
                prefix += "/";

            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            var server = new HttpServer(config);
            // One invoker is shared by all request tasks; requests reach the controllers in
            // memory, without a second network hop.
            var invoker = new HttpMessageInvoker(server);

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                // GetContext blocks until a request arrives, so the loop takes one request per
                // pass.
                HttpListenerContext context = listener.GetContext();
                // The task is not awaited. ServeAsync catches its own exceptions, so a failing
                // request does not stop the loop.
                Task.Run(() => ServeAsync(invoker, context));
            }
        }

        private static async Task ServeAsync(HttpMessageInvoker invoker, HttpListenerContext context)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                // The whole request body is buffered in memory before it is handed to the
                // pipeline.
                var body = new MemoryStream();
                await context.Request.InputStream.CopyToAsync(body).ConfigureAwait(false);
                // Rewinds the buffer after the copy; otherwise StreamContent would start reading
                // at the end and the controllers would see an empty body.
                body.Position = 0;
                request.Content = new StreamContent(body);
                foreach (string name in context.Request.Headers.AllKeys)
                {
                    string[] values = context.Request.Headers.GetValues(name);
                    // Headers that HttpRequestHeaders rejects, such as Content-Type, are retried
                    // as content headers. This is why Content is assigned before this loop.
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }

                using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    // The status code is set before any header or body is written to the listener
                    // response.
                    context.Response.StatusCode = (int) response.StatusCode;
                    foreach (var header in response.Headers.Concat(response.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
                    {
                        // These two are skipped because the listener derives framing from
                        // ContentLength64, which is set below.
                        if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) ||
                            header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                            continue;
                        // A header with several values becomes one comma-separated line, for
                        // example "no-cache, no-store".
                        context.Response.Headers.Add(header.Key, string.Join(", ", header.Value));
                    }
                    if (response.Content != null)
                    {
                        // The body is read fully so its exact length can be set before writing. A
                        // response without content gets no length or body here.
                        byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        context.Response.ContentLength64 = bytes.Length;
                        await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{context.Request.HttpMethod} {context.Request.Url}: {ex}");
                try
                {
                    // Setting the status can fail once the response has started. The empty catch
                    // keeps that from escaping, so the finally block still runs.
                    context.Response.StatusCode = 500;
                }
                catch { }
            }
            finally
            {
                // Close sends what was written and releases the connection on success and on
                // failure.
                context.Response.Close();
            }
        }
    }
}
