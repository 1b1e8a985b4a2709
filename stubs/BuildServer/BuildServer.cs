// Stand-in for the Jenkins build server the firmware builds come from: an HttpListener on 127.0.0.1 (a free port)
// holding jobs, their successful builds with artifacts, and promotions of builds. It serves Jenkins' XML API: the
// server's job list, each build, promotion list, promotion process and promotion build is an XML document, and
// <object>/api/xml?xpath=X&wrapper=W answers the nodes X selects in it (inside <W>, or the single node when no wrapper
// is given); <build>/artifact/<relativePath> serves an artifact's bytes. A build is named by its number or by
// lastSuccessfulBuild (the latest).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace BuildServerStandIn
{
    public sealed class BuildServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, List<Dictionary<string, byte[]>>> _builds = new Dictionary<string, List<Dictionary<string, byte[]>>>();
        private readonly Dictionary<(string, string), List<int>> _promotions = new Dictionary<(string, string), List<int>>();

        public BuildServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(Url.ToString());
            _listener.Start();
            new Thread(ServeLoop) { IsBackground = true, Name = "BuildServer" }.Start();
        }

        public Uri Url { get; }

        public Uri JobUrl(string job) => new Uri(Url, $"job/{job}/");

        public Uri BuildUrl(string job, int number) => new Uri(JobUrl(job), $"{number}/");

        /// <summary>Adds a successful build of the job with its artifacts (relative path, bytes); returns its number.</summary>
        public int AddBuild(string job, params (string RelativePath, byte[] Content)[] artifacts)
        {
            lock (_builds)
            {
                if (!_builds.TryGetValue(job, out var builds))
                    _builds[job] = builds = new List<Dictionary<string, byte[]>>();
                builds.Add(artifacts.ToDictionary(a => a.RelativePath, a => a.Content));
                return builds.Count;
            }
        }

        /// <summary>Promotes the job's build by the promotion process.</summary>
        public void Promote(string job, string process, int build)
        {
            lock (_builds)
            {
                if (!_promotions.TryGetValue((job, process), out var promoted))
                    _promotions[(job, process)] = promoted = new List<int>();
                promoted.Add(build);
            }
        }

        private void ServeLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var n = path.Length;
            byte[] body = null;
            lock (_builds)
            {
                if (n >= 2 && path[n - 2] == "api" && path[n - 1] == "xml")
                {
                    var document = Document(path.Take(n - 2).ToArray());
                    if (document != null)
                    {
                        Reply(context.Response, 200, "application/xml", Select(document, context.Request.QueryString["xpath"], context.Request.QueryString["wrapper"]));
                        return;
                    }
                }
                else if (n > 4 && path[0] == "job" && path[3] == "artifact")
                    Build(path[1], path[2])?.TryGetValue(string.Join("/", path.Skip(4)), out body);
            }
            if (body == null)
                Reply(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            else
                Reply(context.Response, 200, "application/octet-stream", body);
        }

        private Dictionary<string, byte[]> Build(string job, string name)
        {
            if (!_builds.TryGetValue(job, out var builds))
                return null;
            var number = name == "lastSuccessfulBuild" ? builds.Count : int.TryParse(name, out var i) ? i : 0;
            return number >= 1 && number <= builds.Count ? builds[number - 1] : null;
        }

        // The XML document of the object at the path: the server's job list, a build, a job's promotion list, a promotion process or one of its builds.
        private string Document(string[] path)
        {
            if (path.Length == 0)
                return "<hudson>" + string.Concat(_builds.Keys.Select(j => $"<job><name>{Escape(j)}</name><url>{JobUrl(j)}</url></job>")) + "</hudson>";
            if (path.Length < 3 || path[0] != "job")
                return null;
            var job = path[1];
            var jobUrl = JobUrl(job);
            if (path.Length == 3 && path[2] != "promotion")
            {
                var build = Build(job, path[2]);
                if (build == null)
                    return null;
                var number = path[2] == "lastSuccessfulBuild" ? _builds[job].Count : int.Parse(path[2]);
                // A build's document holds only its artifacts, number and url, while Jenkins' also
                // carries fields such as result and timestamp. Every build here counts as
                // successful.
                return "<freeStyleBuild>"
                    + string.Concat(build.Keys.Select(p => $"<artifact><fileName>{Escape(p.Split('/').Last())}</fileName><relativePath>{Escape(p)}</relativePath></artifact>"))
                    + $"<number>{number}</number><url>{BuildUrl(job, number)}</url></freeStyleBuild>";
            }
            var processes = _promotions.Where(p => p.Key.Item1 == job).ToDictionary(p => p.Key.Item2, p => p.Value);
            if (path.Length == 3)
                return "<hudson.plugins.promoted_builds.JobPropertyImpl>"
                    + string.Concat(processes.Keys.Select(p => $"<process><name>{Escape(p)}</name><url>{ProcessUrl(jobUrl, p)}</url></process>"))
                    + "</hudson.plugins.promoted_builds.JobPropertyImpl>";
            if (path.Length < 5 || path[2] != "promotion" || path[3] != "process" || !processes.TryGetValue(path[4], out var promoted))
                return null;
            var processUrl = ProcessUrl(jobUrl, path[4]);
            if (path.Length == 5)
                return $"<process><name>{Escape(path[4])}</name><url>{processUrl}</url><lastSuccessfulBuild><number>{promoted.Count}</number>"
                    + $"<url>{processUrl}promotionBuild/{promoted.Count}/</url></lastSuccessfulBuild></process>";
            if (path.Length != 7 || path[5] != "promotionBuild" || !int.TryParse(path[6], out var index) || index < 1 || index > promoted.Count)
                return null;
            return $"<promotion><number>{index}</number><url>{processUrl}promotionBuild/{index}/</url>"
                + $"<target><number>{promoted[index - 1]}</number><url>{BuildUrl(job, promoted[index - 1])}</url></target></promotion>";
        }

        private static Uri ProcessUrl(Uri jobUrl, string process) => new Uri(jobUrl, $"promotion/process/{Uri.EscapeDataString(process)}/");

        private static string Escape(string text) => SecurityElement.Escape(text);

        // What Jenkins' xpath API answers: the selected nodes inside the wrapper, or the one selected node.
        private static byte[] Select(string document, string xpath, string wrapper)
        {
            var xml = new XmlDocument { XmlResolver = null };
            xml.LoadXml(document);
            var nodes = xpath == null ? new List<XmlNode> { xml.DocumentElement } : xml.SelectNodes(xpath).Cast<XmlNode>().ToList();
            if (wrapper != null)
                return Encoding.UTF8.GetBytes($"<{wrapper}>{string.Concat(nodes.Select(node => node.OuterXml))}</{wrapper}>");
            if (nodes.Count != 1)
                throw new InvalidOperationException($"XPath {xpath} matched {nodes.Count} nodes");
            return Encoding.UTF8.GetBytes(nodes[0].OuterXml);
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
