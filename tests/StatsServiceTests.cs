/*
 * Checks that logging in and logging off each post a form over HTTP naming the character and
 * server, and that the login form also carries the population. The default web proxy is pointed at
 * a local listener, so the posts reach it. Post then answers each request by hand until one with
 * the wanted query shows up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Decal.Adapter;
using Xunit;

namespace ACPlus.Tests
{
    public class StatsServiceTests
    {
        [Fact]
        public void LoginAndLogoffPostConnectAndDisconnectForms()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (Game game = new Game())
                {
                    // Set once the Game is made: the first one made, and each Dispose, send the posts
                    // to a port where nothing answers.
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
                    game.LoggedIn();
                    string connect = Post(listener, "?connect ");
                    ClientHost.Logoff();
                    string disconnect = Post(listener, "?disconnect ");
                    foreach (string form in new[] { connect, disconnect })
                        Assert.Contains("sName=Tester&sServer=Testserver", form);
                    Assert.Contains("iPopulation=1234", connect);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>The next request whose first line holds the query, answered with an empty 200; fails after 10 s.</summary>
        static string Post(TcpListener listener, string query)
        {
            // A single 10-second deadline covers every connection accepted in this call.
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < deadline)
            {
                var accept = listener.AcceptTcpClientAsync();
                // If no connection arrives in the time left, the test fails with the query in its
                // message.
                Assert.True(accept.Wait(deadline - DateTime.Now), "No request with " + query);
                using (TcpClient client = accept.Result)
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    string request = "";
                    byte[] buffer = new byte[4096];
                    // Reads until the blank line that ends the headers; part of the body may come
                    // in the same reads.
                    while (!request.Contains("\r\n\r\n"))
                        request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    if (request.Contains("Expect: 100-continue"))
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                    // Content-Length counts bytes, so the body is measured with GetByteCount and
                    // not by its character count.
                    int length = int.Parse(request.Split(new[] { "Content-Length: " }, StringSplitOptions.None)[1].Split('\r')[0]);
                    string body = request.Substring(request.IndexOf("\r\n\r\n") + 4);
                    while (Encoding.UTF8.GetByteCount(body) < length)
                        body += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    // Every request gets an empty 200 answer, even one that is not wanted, so its
                    // sender is not left waiting.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                    // Through a proxy the request line carries the full address, so the query is
                    // searched for in the first line only.
                    if (request.Substring(0, request.IndexOf('\r')).Contains(query))
                        return body;
                }
            }
            // Reached when the deadline passes between connections without a match.
            throw new TimeoutException("No request with " + query);
        }
    }
}
