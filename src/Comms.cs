/*
 * Sends character session details and uploaded text to a remote web service as form-encoded HTTP
 * POSTs, and hands any reply to listeners. Upload, Connect and Disconnect each build a key/value
 * dictionary and pass it to Send. Send queues the dictionary and starts a background thread.
 * ThreadPost takes one queued item, posts it with the command as the query string, reads the whole
 * reply and raises Received with it parsed into CommsReceivedEventArgs. The locked queue is how
 * work passes from callers to the worker threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using Decal.Adapter;

namespace ACPlus
{
    internal static class Comms
    {
        private static readonly Queue<CommsData> PendingUpload = new Queue<CommsData>();
        private const string Url = "http://www.plugin-stats.example/ac/acplus.php";

        /// <summary>
        /// Raised on a background thread with a null sender, so handlers run at the same time as
        /// the code that called Send.
        /// </summary>
        public static event EventHandler<CommsReceivedEventArgs> Received;

        internal static void Upload(string text)
        {
            Send("upload", new Dictionary<string, string>
            {
                { "content", text }
            });
        }

        internal static void Connect()
        {
            Send("connect", new Dictionary<string, string>
            {
                { "sName", CoreManager.Current.CharacterFilter.Name },
                { "sServer", CoreManager.Current.CharacterFilter.Server },
                { "iPopulation", CoreManager.Current.CharacterFilter.ServerPopulation.ToString() },
                { "sVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString(4) }
            });
        }
        internal static void Disconnect()
        {
            Send("disconnect", new Dictionary<string, string>
            {
                { "sName", CoreManager.Current.CharacterFilter.Name },
                { "sServer", CoreManager.Current.CharacterFilter.Server }
            });
        }

        private static void Send(string command, Dictionary<string, string> content)
        {
            // Each call queues one item and starts one thread, so each thread dequeues exactly one
            // item. The queue is locked, since the threads dequeue while later sends enqueue.
            lock (PendingUpload)
                PendingUpload.Enqueue(new CommsData { Command = command, Content = content });
            // The requests run concurrently, so the order in which they reach the server is not
            // fixed by the queue order.
            new Thread(ThreadPost).Start();
        }

        private static void ThreadPost()
        {
            try
            {
                CommsData commsData;
                lock (PendingUpload)
                    commsData = PendingUpload.Dequeue();

                WebRequest req = WebRequest.Create(Url + "?" + commsData.Command);
                req.Method = "POST";

                StringBuilder postData = new StringBuilder();

                foreach (string key in commsData.Content.Keys)
                {
                    // Each pair is prefixed with an ampersand, and key and value are both
                    // URL-encoded, so a value of "a b&c" goes out as a+b%26c.
                    postData.Append("&" + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(commsData.Content[key]));
                }

                // Drops the leading ampersand of the first pair. An empty dictionary leaves an
                // empty string, Remove then throws, and the catch below drops the request.
                string data = postData.ToString().Remove(0, 1);

                byte[] binaryData = Encoding.UTF8.GetBytes(data);

                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = binaryData.Length;

                Stream stream = req.GetRequestStream();

                stream.Write(binaryData, 0, binaryData.Length);
                stream.Close();

                WebResponse resp = req.GetResponse();

                stream = resp.GetResponseStream();

                StreamReader reader = new StreamReader(stream);
                string text = reader.ReadToEnd();
                if (Received != null)
                {
                    Received(null, new CommsReceivedEventArgs(text));
                }

                reader.Close();
                stream.Close();
                resp.Close();

            }
            catch (Exception)
            {
            }
        }

    }
}
