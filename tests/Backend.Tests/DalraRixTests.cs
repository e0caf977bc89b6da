/*
 * Checks that RestSharpHelper.Create adds Basic credentials only when a password is given. Each
 * test starts a listener on a free loopback port that answers one request and then stops. It sends
 * one "ping" request through the created client and compares the text the listener echoes back.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DalraRix;
using RestSharp;
using Xunit;

namespace Backend.Tests
{
    public class DalraRixTests
    {
        /// <summary>
        /// Stand-in HTTP endpoint on 127.0.0.1: answers one request with its Authorization header
        /// and the caller's address.
        /// </summary>
        private static (string url, Task<string> answered) StartEndpoint()
        {
            int port = HttpServer.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task<string> answered = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                // The reply is the Authorization header, a pipe, then the caller's address. With
                // no header, the text before the pipe is empty.
                string body = $"{context.Request.Headers["Authorization"]}|{context.Request.RemoteEndPoint.Address}";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // The listener stops after its single answer, so each endpoint serves exactly one
                // request.
                listener.Stop();
                return body;
            });
            return ($"http://127.0.0.1:{port}/", answered);
        }

        [Fact]
        public void ClientWithBasicAuthSendsCredentials()
        {
            var (url, _) = StartEndpoint();
            RestResponse response = RestSharpHelper.Create(url, "user", "secret", TimeSpan.FromSeconds(10), (string)null).Execute(new RestRequest("ping"));
            // The expected header is "Basic " followed by the Base64 of "user:secret", the name
            // and password joined by a colon.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")) + "|127.0.0.1", response.Content);
        }

        [Fact]
        public void ClientWithoutPasswordSendsNoCredentials()
        {
            var (url, _) = StartEndpoint();
            RestResponse response = RestSharpHelper.Create(url, "user", "", null, (string)null).Execute(new RestRequest("ping"));
            // An empty password must send no header at all, so the echo starts directly with the
            // pipe.
            Assert.Equal("|127.0.0.1", response.Content);
        }
    }
}
