/*
 * Runs the program's Web API setup inside an in-memory HttpServer so tests can send OData requests
 * with Basic credentials and read the JSON replies, and opens database contexts to seed or check
 * data directly. The static constructor removes the previous test database file before the server
 * is built, and every client and context afterwards shares that one server and database, so
 * parallel test runs are disabled for the whole assembly.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Common.Utils;
using Newtonsoft.Json.Linq;
using SolneLia;
using SolneLia.Controllers;
using SolneLia.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolneLia.Tests
{
    /// <summary>
    /// The real WebApiConfig in an in-memory HttpServer, over a fresh database made from the
    /// stand-in's schema and demo data.
    /// </summary>
    public static class Api
    {
        public const string User = "DEMO";
        public const string Password = "demo-password";

        private static readonly HttpServer Server;

        static Api()
        {
            // Runs once per test process, before the first Client, Db or Send call, so a database
            // left by an earlier run is never reused.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanlazoTouchTests.db"));
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // Error details are always returned so that a failing Expect shows the server's
            // exception text in its assertion message.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            Server = new HttpServer(config);
        }

        public static HttpClient Client(string user = User, string password = Password)
        {
            // Passing false as disposeHandler means disposing this client leaves the shared server
            // running for the other tests.
            var client = new HttpClient(Server, false) { BaseAddress = new Uri("http://localhost/odata/") };
            // A null user sends no Authorization header, for unauthenticated requests; otherwise
            // Client("DEMO", "demo-password") sends Basic with the Base64 of "DEMO:demo-password".
            if (user != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return client;
        }

        public static LanlazoTouchEntities Db()
        {
            return BaseODataController.GetNewConnection();
        }

        /// <summary>An enabled or disabled API user with the given access list rows.</summary>
        public static void AddApiUser(string name, string password, bool enabled, params API_ACCESS_LIST[] access)
        {
            using (var db = Db())
            {
                var user = new API_ACCESS
                {
                    USERNAME = name,
                    ENABLED = enabled,
                    PASSWORD = new Encryption("ENCRYPTION_PASSWORD_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER").Encrypt(password)
                };
                db.API_ACCESS.Add(user);
                // This first SaveChanges is what fills user.ID, which every access row needs as
                // USERNAME_ID before it is added.
                db.SaveChanges();
                foreach (var row in access)
                {
                    row.USERNAME_ID = user.ID;
                    db.API_ACCESS_LIST.Add(row);
                }
                db.SaveChanges();
            }
        }

        public static HttpResponseMessage Send(string method, string url, object body = null, HttpClient client = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
                request.Content = new StringContent(body is string text ? text : JObject.FromObject(body).ToString(),
                    Encoding.UTF8, "application/json");
            // Blocks on the result; without a client, a new one for the DEMO user is made.
            return (client ?? Client()).SendAsync(request).Result;
        }

        public static JObject Json(this HttpResponseMessage response)
        {
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The response's JSON, after checking its status (the body is shown when it differs).</summary>
        public static JObject Expect(this HttpResponseMessage response, int status)
        {
            string body = response.Content?.ReadAsStringAsync().Result ?? "";
            Assert.True(status == (int) response.StatusCode, $"expected {status}, got {(int) response.StatusCode}: {body}");
            // An empty body gives an empty JObject, and a leading byte order mark is trimmed
            // before parsing.
            return body.Length == 0 ? new JObject() : JObject.Parse(body.TrimStart('\uFEFF'));
        }
    }
}
