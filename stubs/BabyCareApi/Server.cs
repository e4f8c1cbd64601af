// Stand-in for the PrivaRo backend web API: starts it on a loopback address, in-process (tests) or
// from Program (the command line). Every path but /.auth/ and /files/ needs a session opened by
// the login route (X-ZUMO-AUTH header), else 401.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace BabyCareApi
{
    public static class Server
    {
        /// <summary>
        /// Starts the server on url (loopback only; port 0 picks a free port) with fresh in-memory
        /// data, and returns once it accepts requests.
        /// </summary>
        public static async Task<RunningServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            CheckLoopback(url);
            Store store = Store.Load();

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(Server).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
                Args = new string[0],
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);

            WebApplication app = builder.Build();
            app.Use((context, next) => Guard(context, next, store));
            app.UseRouting();
            Routes.Map(app, store);

            await app.StartAsync();
            string baseUrl = app.Urls.First();
            return new RunningServer(app, store, baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/");
        }

        private static void CheckLoopback(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp)
                throw new ArgumentException($"Not an http URL: {url}", nameof(url));
            IPAddress address;
            bool loopback = uri.Host == "localhost"
                || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address));
            if (!loopback)
                throw new ArgumentException($"The server binds loopback addresses only, not {uri.Host}.", nameof(url));
        }

        /// <summary>
        /// Drops a trailing "/", checks the session, and turns failures into JSON error answers.
        /// </summary>
        private static async Task Guard(HttpContext context, RequestDelegate next, Store store)
        {
            string path = context.Request.Path.Value ?? "/";
            if (path.Length > 1 && path.EndsWith("/"))
            {
                path = path.TrimEnd('/');
                context.Request.Path = new PathString(path.Length == 0 ? "/" : path);
            }

            try
            {
                bool open = path.StartsWith("/.auth/", StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith("/files/", StringComparison.OrdinalIgnoreCase);
                if (!open)
                {
                    UserRow caller;
                    lock (store.Sync)
                        caller = store.UserOfSession(context.Request.Headers["X-ZUMO-AUTH"].FirstOrDefault());
                    if (caller == null)
                        throw new ApiException(StatusCodes.Status401Unauthorized, "You must be logged in to use this application.");
                    context.Items[Routes.CallerKey] = caller;
                }
                await next(context);
            }
            catch (Exception ex) when (!context.Response.HasStarted)
            {
                int status = StatusCodes.Status500InternalServerError;
                if (ex is ApiException)
                    status = ((ApiException)ex).Status;
                else if (ex is JsonException || ex is FormatException || ex is ArgumentException)
                    status = StatusCodes.Status400BadRequest;
                else
                    Console.Error.WriteLine($"[BabyCareApi] {context.Request.Method} {context.Request.Path}: {ex}");

                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(new { message = ex.Message }));
            }
        }
    }

    /// <summary>
    /// A started server: its address, its data, and how to stop it.
    /// </summary>
    public sealed class RunningServer : IAsyncDisposable
    {
        private readonly WebApplication app;
        private Task stopping;

        internal RunningServer(WebApplication app, Store store, string baseUrl)
        {
            this.app = app;
            Store = store;
            BaseUrl = baseUrl;
        }

        /// <summary>
        /// The address it listens on, ending with "/" (e.g. "http://127.0.0.1:5080/"); what
        /// PRIVARO_API_URL should be set to.
        /// </summary>
        public string BaseUrl { get; }

        /// <summary>
        /// What it stores, and the mails it "sent".
        /// </summary>
        public Store Store { get; }

        /// <summary>
        /// Completes when the process is asked to stop (Ctrl+C, SIGTERM) and the server has
        /// stopped.
        /// </summary>
        public async Task WaitForShutdownAsync()
        {
            await app.WaitForShutdownAsync();
            await StopAsync();
        }

        public Task StopAsync()
        {
            lock (app)
                return stopping ?? (stopping = Stop());
        }

        private async Task Stop()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public ValueTask DisposeAsync()
        {
            return new ValueTask(StopAsync());
        }
    }

    /// <summary>
    /// A request the server refuses, with the status to answer.
    /// </summary>
    internal class ApiException : Exception
    {
        public ApiException(int status, string message)
            : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }
}
