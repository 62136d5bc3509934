/*
 * Checks how Config builds its API addresses from Settings.Default, and that Extensions.post sends
 * a form by HTTP POST and returns the reply text, using an HttpListener on a free loopback port.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SyreTec.Properties;
using Xunit;

namespace SyreTec.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void The_api_urls_follow_the_domain_the_scheme_and_the_alternate_server()
        {
            // The url fields are only rebuilt inside loadDomain, so it is called again after each
            // settings change, and the asserts read what the last call produced.
            Config.domain = "login.vpn.example";
            Settings.Default.UseChangeserver = false;
            Settings.Default.UseHttpsLogin = false;
            Config.loadDomain();
            Assert.StartsWith("http://login.vpn.example/", Config.urlLogin);

            Settings.Default.UseHttpsLogin = true;
            Config.loadDomain();
            Assert.StartsWith("https://login.vpn.example/", Config.urlLogin);
            Assert.StartsWith("https://login.vpn.example/", Config.urlCheckSession);
            Assert.StartsWith("https://login.vpn.example/", Config.urlPayment);

            Settings.Default.UseChangeserver = true;
            Settings.Default.UseAlterUrl = "https://alt.vpn.example/";
            Config.loadDomain();
            Assert.StartsWith("https://alt.vpn.example/api/", Config.urlSessionConnect);
            // The alternate address already ends in a slash, so this checks that joining it with
            // the api path does not leave a doubled slash.
            Assert.DoesNotContain("//api", Config.urlSessionConnect);
            // Settings.Default is shared by every test, so the alternate server is switched back
            // off for the tests that follow.
            Settings.Default.UseChangeserver = false;
        }

        private static int FreePort()
        {
            // Port zero lets the system pick an unused port. The listener is stopped at once so
            // that port can be taken by the test server, or left with nothing answering.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task Post_sends_the_form_and_returns_the_reply()
        {
            Settings.Default.UseInternalProxy = false;
            string url = "http://127.0.0.1:" + FreePort() + "/api/login/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // GetContext blocks until a request comes, so the server runs on its own task
                // while post runs here. It answers with a fixed JSON body and hands back the
                // method, content type and body it received.
                Task<string> received = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = Encoding.UTF8.GetBytes("{\"status\": true}");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return context.Request.HttpMethod + " " + context.Request.ContentType + " " + body;
                });

                string answer = Extensions.post(url, "nonce=abc&username=user1", false, 5000);

                Assert.Equal("{\"status\": true}", answer);
                Assert.Equal("POST application/x-www-form-urlencoded nonce=abc&username=user1", await received);
            }
        }

        [Fact]
        public void Post_gives_an_empty_reply_when_nothing_answers()
        {
            // Nothing listens on the free port, so the connection fails and post returns an empty
            // string rather than throwing.
            Assert.Equal("", Extensions.post("http://127.0.0.1:" + FreePort() + "/api/login", "nonce=abc", true, 2000));
        }
    }
}
