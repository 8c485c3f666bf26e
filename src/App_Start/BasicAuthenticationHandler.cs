/*
 * Sets the caller's principal from Basic credentials on every request before passing it down the
 * pipeline. The same principal, or null when the header is missing, not Basic, not valid Base64 or
 * has no user name before a colon, is written to both the request context and the current thread.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia
{
    /// <summary>
    /// Reads "Authorization: Basic ..." into the principal BaseODataController.GetUserPrincipal reads:
    /// the user name as the identity's NameClaimType and the password as its RoleClaimType.
    /// With no such header the request has no principal.
    /// </summary>
    public class BasicAuthenticationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            ClaimsPrincipal principal = null;
            AuthenticationHeaderValue header = request.Headers.Authorization;
            // The scheme is matched without regard to case, so "basic" and "BASIC" are read too.
            if (header != null && "Basic".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase) && header.Parameter != null)
            {
                string credentials;
                try
                {
                    // Malformed Base64 throws FormatException, which is caught and treated as no
                    // credentials rather than failing the request.
                    credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
                }
                catch (FormatException)
                {
                    credentials = null;
                }
                // Only the first colon splits name from password: "ann:se:cret" gives name "ann"
                // and password "se:cret". No colon gives -1 and an empty name gives 0, and neither
                // yields a principal.
                int colon = credentials?.IndexOf(':') ?? -1;
                if (colon > 0)
                    principal = new ClaimsPrincipal(new ClaimsIdentity(new Claim[0], "Basic",
                        credentials.Substring(0, colon), credentials.Substring(colon + 1)));
            }
            // Both assignments run even when principal is null, so whatever the thread held before
            // is overwritten.
            request.GetRequestContext().Principal = principal;
            Thread.CurrentPrincipal = principal;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
