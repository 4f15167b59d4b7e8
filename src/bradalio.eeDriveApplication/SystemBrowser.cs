using IdentityModel.OidcClient.Browser;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace bradalio.eeDriveApplication
{
    /// <summary>
    /// Lets the user log in with the system browser: opens it at the login page and takes the answer
    /// that the identity provider sends to the redirect URI on this machine; without an end URL (logout)
    /// there is no answer to wait for
    /// </summary>
    public class SystemBrowser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // Without an end URL no redirect comes back, so the browser is only opened and success
            // is reported at once.
            if (string.IsNullOrEmpty(options.EndUrl))
            {
                Process.Start(new ProcessStartInfo(options.StartUrl) { UseShellExecute = true });
                return new BrowserResult { ResultType = BrowserResultType.Success };
            }

            using (HttpListener listener = new HttpListener())
            {
                // HttpListener prefixes must end with '/'. Trimming first leaves exactly one
                // slash.
                listener.Prefixes.Add(options.EndUrl.TrimEnd('/') + "/");
                // The listener is started before the browser opens, so a fast redirect is not
                // missed.
                listener.Start();
                Process.Start(new ProcessStartInfo(options.StartUrl) { UseShellExecute = true });

                Task<HttpListenerContext> redirect = listener.GetContextAsync();
                // A cancelled token ends the delay early. That is reported as UserCancel, and an
                // elapsed Timeout as Timeout.
                if (await Task.WhenAny(redirect, Task.Delay(options.Timeout, cancellationToken)) != redirect)
                {
                    return new BrowserResult
                    {
                        ResultType = cancellationToken.IsCancellationRequested ? BrowserResultType.UserCancel : BrowserResultType.Timeout
                    };
                }

                HttpListenerContext context = await redirect;
                // The response is closed so the browser gets an answer and stops waiting.
                context.Response.Close();
                // The full redirect URL, query included, is returned for the OIDC client to read.
                return new BrowserResult
                {
                    ResultType = BrowserResultType.Success,
                    Response = context.Request.Url.ToString()
                };
            }
        }
    }
}
