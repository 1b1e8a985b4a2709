/*
 * Reads a build server's XML API to list jobs, promotions and artifact download links. Every
 * public method builds a query URL, either against the configured server root or against a URL the
 * caller passes in. SelectNodesAsync fetches that URL through GetXmlAsync and applies a local
 * XPath selector. The callers then turn the text of each matched node into strings or absolute
 * Uris. The class keeps no state between calls, and the server root is re-read from settings on
 * each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace common.Utilities
{
    public static class BuildDownloader
    {
        private static Uri BuildServer => new Uri(Properties.CommonSettings.Default.BuildServer);

        public static Task<Uri> GetDownloadUrlAsync(string path, string artifactSelector = "FullDiag")
        {
            // A null or empty selector becomes a null Regex, which accepts the first artifact. The
            // default is unanchored, so it matches any artifact path that contains FullDiag.
            return GetDownloadUrlAsync(new Uri(BuildServer, "job/" + path), string.IsNullOrEmpty(artifactSelector) ? null : new Regex(artifactSelector));
        }

        private static async Task<Uri> GetDownloadUrlAsync(Uri uriToJob, Regex artifactSelector)
        {
            var urlList = await GetDownloadUrlsAsync(uriToJob);
            // The server's artifact order decides which of several matching artifacts is returned.
            Uri url = urlList.FirstOrDefault(url => artifactSelector == null || artifactSelector.IsMatch(url.AbsolutePath));
            if (url == null)
            {
                throw new Exception($"No artifacts match artifact selector {artifactSelector} at {uriToJob}");
            }
            return url;
        }

        public static async Task<string> GetHttpPrefixAsync()
        {
            // The pattern .* matches every job URL, so any listed job will do. First throws if the
            // server lists no jobs.
            var jobUrls = await ListJobsAsync(new Regex(".*", RegexOptions.Compiled)); //need any match
            var regex = new Regex("(https?)");
            var protocolMatch = regex.Match(jobUrls.First());
            if (!protocolMatch.Success)
            {
                throw new Exception($"The URI must contain http or https. Address is: {jobUrls.First()}");
            }
            return protocolMatch.Value;
        }

        public static async Task<IList<Uri>> GetDownloadUrlsAsync(Uri uriToJob)
        {
            // The XPath query runs on the server and wraps each relativePath element in an
            // artifacts root. The local selector then picks those elements.
            var nodes =
                await SelectNodesAsync(new Uri(uriToJob, "api/xml?xpath=/*/artifact/relativePath&wrapper=artifacts"),
                    "artifacts/relativePath");

            var uris = new List<Uri>();
            // Each relative path is resolved against the job URI. Unless that URI ends in '/', its
            // last segment is replaced.
            uris.AddRange(nodes.Select(node => new Uri(uriToJob, "artifact/" + node.InnerText)));
            return uris;
        }

        private static async Task<XmlDocument> GetXmlAsync(Uri requestUri)
        {
            // The client is created per call and disposed when the method returns. A request
            // slower than 60 seconds ends as cancellation.
            using var client = new HttpClient {
                Timeout = TimeSpan.FromSeconds(60) //sometimes the finding of the BT firmware is being slow.
            };

            // The continuation turns each outcome into a result or a typed exception: a timeout
            // becomes TimeoutException, and a fault rethrows the first inner exception.
            string response = await client.GetStringAsync(requestUri).ContinueWith(t =>
            {
                switch (t.Status)
                {
                    case TaskStatus.RanToCompletion:
                        return t.Result;
                    case TaskStatus.Canceled:
                        //the operation took too long, we will not be able to continue.
                        throw new TimeoutException($"GetStringAsync({requestUri}) was cancelled!");
                    case TaskStatus.Faulted:
                        if (t.Exception == null)
                        {
                            throw new Exception($"GetStringAsync({requestUri}) faulted, no exception set!");
                        }
                        throw t.Exception.InnerException;
                }
                throw new NotSupportedException($"GetStringAsync({requestUri}) continued in state {t.Status}");
            });

            // With no resolver set, external entities and DTDs referenced by the response are not
            // fetched while loading.
            var result = new XmlDocument { XmlResolver = null };
            result.LoadXml(response);
            return result;
        }

        public static async Task<IList<string>> ListJobsAsync(params Regex[] regexes)
        {
            var urls = new List<string>();
            var nodes = await SelectNodesAsync(new Uri(BuildServer, "api/xml?xpath=/*/job&wrapper=jobs"), "jobs/job/url");
            foreach (XmlNode url in nodes)
            {
                // A null or empty regex array returns every job URL. Otherwise a URL is kept if
                // any one pattern matches it.
                if (regexes == null || !regexes.Any())
                {
                    urls.Add(url.InnerText);
                }
                else if (regexes.Any(regex => regex.IsMatch(url.InnerText)))
                {
                    urls.Add(url.InnerText);
                }
            }

            return urls;
        }

        private static async Task<IEnumerable<XmlNode>> SelectNodesAsync(Uri uri, string selector)
        {
            var doc = await GetXmlAsync(uri);
            XmlNodeList names = doc.SelectNodes(selector);
            // A null node list becomes an empty sequence, so callers can always enumerate the
            // result.
            return names != null ? names.Cast<XmlNode>() : new List<XmlNode>();
        }

        public static async Task<IList<string>> ListPromotionsForJobAsync(string urlToJob)
        {
            // urlToJob must be absolute, or the Uri constructor throws.
            var nodes =
                await SelectNodesAsync(new Uri(new Uri(urlToJob), "promotion/api/xml?xpath=/*/*/url&wrapper=urls"),
                    "urls/url");
            var urls = new List<string>();
            urls.AddRange(nodes.Select(n => n.InnerText));
            return urls;
        }

        public static async Task<IList<Uri>> GetArtifactsAsync(string url, Regex regex = null)
        {
            // A promotion URL takes two hops: from the promotion's lastSuccessfulBuild, then to
            // that build's target URL. Each hop uses First, which throws if the server returns no
            // url node.
            if (url.Contains("promotion"))
            {
                //we went to the promotion page
                var nodes = await SelectNodesAsync(new Uri(new Uri(url), "api/xml?xpath=/*/lastSuccessfulBuild/url"),
                    "/url");
                url = (await SelectNodesAsync(new Uri(nodes.First().InnerText + "/api/xml?xpath=/*/target/url"), "/url")).First().InnerText;
            }
            else if (!url.Contains("lastSuccessfulBuild"))
            {
                //if there is no "lastSuccessfulBuild" part of the URL add it
                url = url + "lastSuccessfulBuild/";
            }
            var downloadUrls = await GetDownloadUrlsAsync(new Uri(url));
            // A null regex returns every artifact. Otherwise the regex is tested against the path
            // only, not the host.
            return downloadUrls.Where(uri => regex == null || regex.IsMatch(uri.AbsolutePath)).ToList();
        }
    }
}
