/*
 * Builds RestSharp clients and the HttpClient beneath them, optionally with basic credentials, a
 * client certificate, a timeout and a local IP address to send from. The string-address overloads
 * treat a blank address as no binding and otherwise parse it with IPAddress.Parse, which throws on
 * malformed text. Every RestClient path goes through CreateHttpClient. When a bind address is
 * given, that goes through CreateStandardSocketsHttpHandler, whose connect callback opens each
 * connection from that address.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace DalraRix
{
    public static class RestSharpHelper
    {
        public static RestClient Create(string url, X509Certificate2 cert, TimeSpan? timeout = null, string networkIpAddress = null)
        {
            return Create(url, cert, timeout, string.IsNullOrWhiteSpace(networkIpAddress) ? null : IPAddress.Parse(networkIpAddress));
        }

        /// <summary>
        /// The cast picks the certificate overload, so this builds a client with no certificate.
        /// </summary>
        public static RestClient Create(string url, TimeSpan? timeout = null, IPAddress bindAddress = null) => Create(url, (X509Certificate2)null, timeout, bindAddress);

        public static RestClient Create(string url, string username, string password, TimeSpan? timeout, string networkIpAddress)
        {
            return Create(url, username, password, timeout, string.IsNullOrWhiteSpace(networkIpAddress) ? null : IPAddress.Parse(networkIpAddress));
        }

        public static RestClient Create(string url, string username, string password, TimeSpan? timeout, IPAddress networkIpAddress)
        {
            // The credential path passes no certificate, so it only uses basic authentication over
            // a plain or bound handler.
            HttpClient client = CreateHttpClient(networkIpAddress, null);

            var options = new RestClientOptions(url);
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                options.Authenticator = new HttpBasicAuthenticator(username, password);
            }

            // A zero or negative timeout is ignored, leaving the options' default timeout in
            // place.
            if (timeout.HasValue && timeout.Value.TotalMilliseconds > 0) { options.Timeout = timeout; }

            var restClient = new RestClient(client, options);

            return restClient;
        }

        public static RestClient Create(string url, X509Certificate2 cert, TimeSpan? timeout, IPAddress networkIpAddress)
        {
            HttpClient client = CreateHttpClient(networkIpAddress, cert);

            var options = new RestClientOptions(url);
            if (cert != null)
            {
                options.ClientCertificates = new X509CertificateCollection();
                options.ClientCertificates.Add(cert);
            }

            if (timeout.HasValue && timeout.Value.TotalMilliseconds > 0) { options.Timeout = timeout; }

            var restClient = new RestClient(client, options);

            return restClient;
        }

        public static HttpClient CreateHttpClient(string networkIpAddress, X509Certificate2 cert)
        {
            return CreateHttpClient(string.IsNullOrWhiteSpace(networkIpAddress) ? null : IPAddress.Parse(networkIpAddress), cert);
        }

        public static HttpClient CreateHttpClient(IPAddress networkIpAddress, X509Certificate2 cert)
        {
            HttpClient httpClient;
            // Binding takes priority. With both an address and a certificate, the certificate goes
            // into the sockets handler's SSL options instead of an HttpClientHandler.
            if (networkIpAddress != null)
            {
                httpClient = new HttpClient(CreateStandardSocketsHttpHandler(networkIpAddress, cert));
            }
            else if (cert != null)
            {
                var clientHandler = new HttpClientHandler();
                clientHandler.ClientCertificates.Add(cert);

                httpClient = new HttpClient(clientHandler);
            }
            else
            {
                httpClient = new HttpClient();
            }

            return httpClient;
        }

        public static SocketsHttpHandler CreateStandardSocketsHttpHandler(IPAddress networkIpAddress, X509Certificate2 cert)
        {
            var clientHandler = new SocketsHttpHandler()
            {
                ConnectCallback = async (context, cancellationToken) =>
                {
                    // The socket's address family follows the bind address, so an IPv6 bind
                    // address creates an IPv6 socket.
                    var socket = new Socket(networkIpAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        // Port 0 lets the operating system pick a free local port for each
                        // connection.
                        socket.Bind(new IPEndPoint(networkIpAddress, 0));        // bind to specific interface
                        await socket.ConnectAsync(context.DnsEndPoint);     // bind uses port 0 for dynamic port allocation
                        // With ownsSocket set to true, disposing the returned stream also closes
                        // the socket.
                        return new NetworkStream(socket, ownsSocket: true);
                    }
                    catch
                    {
                        // If the bind or the connect fails, the socket is disposed before the
                        // exception is rethrown, so no socket handle is left open.
                        socket.Dispose();
                        throw;
                    }
                }
            };

            if (cert != null)
            {
                // The collection is replaced rather than appended to, so this certificate is the
                // only one offered.
                clientHandler.SslOptions.ClientCertificates = new X509CertificateCollection();
                clientHandler.SslOptions.ClientCertificates.Add(cert);

            }

            return clientHandler;
        }
    }
}
