/*
 * Stand-in for the vendor's licence server and for TLL Insights, neither of which can be had here.
 * It holds no customer records, so it refuses every activation, deactivation and revocation check
 * with "No customer record was found.", and it acknowledges TLL Insights pings with "OK".
 * It prints the fields of what it receives and keeps the requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Licence server and TLL Insights stand-in on HttpListener
    /// </summary>
    public class LicenseServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();

        /// <summary>
        /// Serve on the prefix given as the argument until stopped with Ctrl+C
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            new LicenseServer(prefix).Start();
            Console.WriteLine("Licence server stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Stand-in listening on the prefix, e.g. http://127.0.0.1:8085/
        /// </summary>
        public LicenseServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// The decoded query fields of the licence server requests, joined by &amp;, and the bodies of the pings received so far
        /// </summary>
        public string[] Requests
        {
            get
            {
                lock (requests)
                    return requests.ToArray();
            }
        }

        /// <summary>
        /// Start serving in the background
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stop serving
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            try
            {
                while (true)
                    Answer(listener.GetContext());
            }
            catch (Exception)
            {
                //the listener was stopped
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string answer;
            if (context.Request.HttpMethod == "POST" && body.StartsWith("tdata="))
            {
                Console.WriteLine("TLL Insights ping: " + string.Join(" | ", body.Substring(6).Split('°')));
                Keep(body);
                answer = "OK";
            }
            else if (context.Request.QueryString["qt"] != null)
            {
                string[] fields = context.Request.QueryString.AllKeys.Select(k => k + "=" + context.Request.QueryString[k]).ToArray();
                Console.WriteLine("Licence server query: " + string.Join(" | ", fields));
                Keep(string.Join("&", fields));
                answer = "No customer record was found.";
            }
            else
            {
                context.Response.StatusCode = 400;
                answer = "Unknown request.";
            }
            byte[] data = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        void Keep(string request)
        {
            lock (requests)
                requests.Add(request);
        }
    }
}
