// Stand-in for the update server's feed of released versions, read by AppCommon.CheckForNewVersion.
// Started as "UpdateFeed.exe <port> <version>...", it serves on http://localhost:<port>/ an RSS 2.0
// document whose item titles are the versions given, in the order given, until it is stopped.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int port) || port < 1 || port > 65535) {
            Console.WriteLine("usage: UpdateFeed <port> <version>...");
            return 1;
        }
        var feed = new XDocument(new XElement("rss", new XAttribute("version", "2.0"),
            new XElement("channel", new XElement("title", "Released versions"),
                args.Skip(1).Select(version => new XElement("item", new XElement("title", version))))));
        byte[] body = Encoding.UTF8.GetBytes(feed.ToString());

        string address = $"http://localhost:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        Console.WriteLine("FeedUrl: " + address);
        while (true) {
            HttpListenerContext context = listener.GetContext();
            context.Response.ContentType = "application/rss+xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
