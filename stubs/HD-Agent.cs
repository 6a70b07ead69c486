// Stand-in for the agent's HTTP server: listens on 127.0.0.1 at the port given, prints each
// request's method, path and body, and answers 200.
using System;
using System.IO;
using System.Net;

class Agent
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            Console.WriteLine("HD-Agent: {0} {1} {2}", ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, body);
            ctx.Response.Close();
        }
    }
}
