// A stand-in for Unity's UnityWebRequest: a GET through System.Net.Http, done when it is sent.
// The environment variable UNITY_WEB_HOSTS ("host=http://127.0.0.1:8765;host2=...") sends a
// request for a listed host to that address, with its path and query kept.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] m_data;

        public string text => m_data == null ? null : Encoding.UTF8.GetString(m_data);

        internal virtual void ReceiveData(byte[] data)
        {
            m_data = data;
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_path;

        public DownloadHandlerFile(string path)
        {
            m_path = path;
        }

        internal override void ReceiveData(byte[] data)
        {
            File.WriteAllBytes(m_path, data);
        }
    }

    /// <summary>
    /// The request is already done when this is returned.
    /// </summary>
    public class UnityWebRequestAsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's UnityWebRequest has no timeout by default. Here any request still running after
        /// 30 seconds ends as a network error.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Uri m_uri;

        private UnityWebRequest(Uri uri)
        {
            m_uri = uri;
        }

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri);

        /// <summary>
        /// Nothing is held past SendWebRequest here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// This blocks the calling thread until the whole body has been read. Unity instead sends
        /// the request in the background and returns at once.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                using var response = s_client.GetAsync(Redirect(m_uri)).GetAwaiter().GetResult();
                responseCode = (long)response.StatusCode;
                error = isHttpError ? $"HTTP/1.1 {responseCode} {response.ReasonPhrase}" : null;
                downloadHandler.ReceiveData(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                isNetworkError = true;
                error = e.Message;
            }

            return new UnityWebRequestAsyncOperation();
        }

        private static Uri Redirect(Uri uri)
        {
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_WEB_HOSTS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                if (parts.Length == 2 && parts[0].Trim() == uri.Host)
                {
                    return new Uri(parts[1].Trim().TrimEnd('/') + uri.PathAndQuery);
                }
            }

            return uri;
        }
    }
}
