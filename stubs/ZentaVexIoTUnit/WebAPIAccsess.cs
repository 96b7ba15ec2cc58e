// Stand-in for the cloud Web API client library: uploads and downloads command files.
namespace ZentaVexIoTUnit
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Text.Json;

    /// <summary>
    /// Exchanges command files with the cloud Web API at one URI.
    /// </summary>
    public class WebAPIAccsess
    {
        private static readonly HttpClient Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

        private readonly string uri;

        private readonly string apiKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebAPIAccsess"/> class.
        /// </summary>
        /// <param name="uri">The resource URI.</param>
        /// <param name="proxy">The proxy (not used by the stand-in).</param>
        /// <param name="id">The user id (not used by the stand-in).</param>
        /// <param name="pwd">The password (not used by the stand-in).</param>
        /// <param name="apiKey">The API key sent as the x-api-key header.</param>
        public WebAPIAccsess(string uri, string proxy, string id, string pwd, string apiKey)
        {
            this.uri = uri;
            this.apiKey = apiKey;
        }

        /// <summary>
        /// POSTs a file to the URI and returns the command info of the reply, or null on failure.
        /// </summary>
        /// <param name="filePath">The file to upload.</param>
        /// <returns>The command info, or null.</returns>
        public CloudCommandInfo CloudFileUpload(string filePath)
        {
            try
            {
                using (var req = this.NewRequest(HttpMethod.Post))
                {
                    req.Content = new ByteArrayContent(File.ReadAllBytes(filePath));
                    using (var res = Client.Send(req))
                    {
                        if (!res.IsSuccessStatusCode)
                        {
                            return null;
                        }

                        var body = res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return JsonSerializer.Deserialize<CloudCommandInfo>(body);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// GETs the URI and writes the body to folder + fileName.
        /// </summary>
        /// <param name="folder">The folder, ending with a separator.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>True when the file was written.</returns>
        public bool CloudFileDownload(string folder, string fileName)
        {
            try
            {
                using (var req = this.NewRequest(HttpMethod.Get))
                using (var res = Client.Send(req))
                {
                    if (res.StatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }

                    File.WriteAllBytes(folder + fileName, res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private HttpRequestMessage NewRequest(HttpMethod method)
        {
            var target = new Uri(this.uri);
            var apiBase = Environment.GetEnvironmentVariable("ZENTAVEX_API_BASE");
            if (!string.IsNullOrEmpty(apiBase))
            {
                target = new Uri(new Uri(apiBase), target.PathAndQuery);
            }

            var req = new HttpRequestMessage(method, target);
            if (this.apiKey != null)
            {
                req.Headers.Add("x-api-key", this.apiKey);
            }

            return req;
        }
    }
}
