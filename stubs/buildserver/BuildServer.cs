// Plain stand-in for the build server that lists the console app's builds and serves their
// packages. It serves a folder of zip packages named "<branch>-<number>.zip" on a port of this
// machine: GET /builds?count=N answers, newest (highest number) first, with
//   <builds><build branch="…" number="…" package="http://…/packages/<file>"/>…</builds>
// and GET /packages/<file> with the package itself.
// Start: mono BuildServerStandIn.exe <port> <folder>, then point BuildServerUrl at
// http://127.0.0.1:<port>/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.BuildServer
{
    public sealed class BuildServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_folder;
        private readonly string m_url;

        public BuildServer(int port, string folder)
        {
            m_folder = folder;
            m_url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(m_url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new BuildServer(int.Parse(args[0]), args[1]))
            {
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    byte[] body = null;

                    if (path == "/builds")
                    {
                        int count;
                        if (!int.TryParse(context.Request.QueryString["count"], out count))
                        {
                            count = int.MaxValue;
                        }
                        body = Encoding.UTF8.GetBytes(ListBuilds(count).ToString());
                        context.Response.ContentType = "application/xml";
                    }
                    else if (path.StartsWith("/packages/"))
                    {
                        string package = Path.Combine(m_folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring("/packages/".Length))));
                        if (File.Exists(package))
                        {
                            body = File.ReadAllBytes(package);
                            context.Response.ContentType = "application/zip";
                        }
                    }

                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private XElement ListBuilds(int count)
        {
            var builds = Directory.GetFiles(m_folder, "*.zip")
                .Select(file => Path.GetFileNameWithoutExtension(file))
                .Where(name => name.LastIndexOf('-') > 0)
                .Select(name => new
                {
                    file = name + ".zip",
                    branch = name.Substring(0, name.LastIndexOf('-')),
                    number = name.Substring(name.LastIndexOf('-') + 1)
                })
                .Where(build => build.number.All(char.IsDigit) && build.number.Length > 0)
                .OrderByDescending(build => long.Parse(build.number))
                .Take(count);

            return new XElement("builds", builds.Select(build => new XElement("build",
                new XAttribute("branch", build.branch),
                new XAttribute("number", build.number),
                new XAttribute("package", m_url + "packages/" + Uri.EscapeDataString(build.file)))));
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
