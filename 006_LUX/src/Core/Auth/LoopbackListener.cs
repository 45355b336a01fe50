using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LUX.Utils;

namespace LUX.Core.Auth
{
    /// <summary>
    /// Receives the Auth0 redirect on http://127.0.0.1:&lt;free port&gt;/callback/.
    /// </summary>
    public sealed class LoopbackListener : IDisposable
    {
        private readonly HttpListener _listener;

        public string RedirectUri { get; }

        public LoopbackListener()
        {
            // HttpListener requires prefixes to end with "/".
            RedirectUri = $"http://127.0.0.1:{GetFreePort()}/callback/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(RedirectUri);
            _listener.Start();
        }

        /// <summary>
        /// Waits for the browser's redirect. Returns null on an error response, a state mismatch or cancellation.
        /// </summary>
        public async Task<LoopbackCallback?> WaitForCallbackAsync(string state, CancellationToken ct)
        {
            var contextTask = _listener.GetContextAsync();
            // Turns the token into a task that completes only as cancelled, so WhenAny can race
            // it. An already-cancelled token completes at once.
            var cancelled = Task.Delay(Timeout.Infinite, ct);
            if (await Task.WhenAny(contextTask, cancelled).ConfigureAwait(false) != contextTask)
            {
                // Stopping the listener in Dispose faults the pending GetContextAsync; observe it.
                _ = contextTask.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                SimpleLogger.Info("[LoopbackListener] Sign-in cancelled.");
                return null;
            }

            var context = await contextTask.ConfigureAwait(false);
            var query = context.Request.QueryString;
            var code = query["code"];
            var error = query["error"];
            var returnedState = query["state"];

            // The page is sent before the checks below so the browser tab always gets a response,
            // even when the callback is rejected.
            var page = Encoding.UTF8.GetBytes(
                "<html><body><p>LUX sign-in " + (error == null ? "complete" : "failed") +
                ". You can close this tab.</p></body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = page.Length;
            await context.Response.OutputStream.WriteAsync(page, 0, page.Length).ConfigureAwait(false);
            context.Response.Close();

            if (error != null)
            {
                SimpleLogger.Error($"[LoopbackListener] Authorization failed: {error} {query["error_description"]}");
                return null;
            }

            // Rejects a redirect not started by this sign-in. A missing state is null and also
            // mismatches.
            if (returnedState != state)
            {
                SimpleLogger.Error("[LoopbackListener] State mismatch in authorization callback.");
                return null;
            }

            // Checked last: a callback without error and with matching state can still lack a
            // code.
            if (string.IsNullOrEmpty(code))
            {
                SimpleLogger.Error("[LoopbackListener] Authorization callback carried no code.");
                return null;
            }

            return new LoopbackCallback(code);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int GetFreePort()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped again so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    public sealed record LoopbackCallback(string Code);
}
