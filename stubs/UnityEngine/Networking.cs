// Stand-in for the Unity engine (not Unity's code): WWWForm and UnityWebRequest over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields for a form-urlencoded POST.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public WWWForm() { }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Real HTTP. Send() starts the request on a background task; the frame loop waits for every
    /// request in flight before each frame and applies the answers on the main thread, so a
    /// coroutine yielding Send() resumes on the first frame after the answer. isError is true on a
    /// network failure or an HTTP status of 400 or more.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();

        sealed class Answer
        {
            public byte[] body;
            public string error;
        }

        sealed class Operation : AsyncOperation
        {
            readonly UnityWebRequest request;
            public Operation(UnityWebRequest request) { this.request = request; }
            internal override bool IsDone() => request.isDone;
            internal override float Progress() => request.isDone ? 1f : 0f;
        }

        readonly string requestUrl;
        readonly HttpMethod method;
        readonly List<KeyValuePair<string, string>> form;
        Task<Answer> task;
        CancellationTokenSource cancel;
        Operation operation;

        UnityWebRequest(string url, HttpMethod method, List<KeyValuePair<string, string>> form, DownloadHandler handler)
        {
            requestUrl = url;
            this.method = method;
            this.form = form;
            downloadHandler = handler;
        }

        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public float downloadProgress => isDone ? 1f : 0f;

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var fields = new List<KeyValuePair<string, string>>();
            if (formFields != null)
                foreach (var kv in formFields) fields.Add(new KeyValuePair<string, string>(kv.Key, kv.Value ?? ""));
            return new UnityWebRequest(uri, HttpMethod.Post, fields, new DownloadHandler());
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, HttpMethod.Post, formData != null ? new List<KeyValuePair<string, string>>(formData.fields) : new List<KeyValuePair<string, string>>(), new DownloadHandler());

        /// <summary>Downloads a bundle (a zip archive); read it with DownloadHandlerAssetBundle.GetContent.</summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            new UnityWebRequest(uri, HttpMethod.Get, null, new DownloadHandlerAssetBundle(uri));

        public AsyncOperation Send()
        {
            if (operation != null) return operation;
            operation = new Operation(this);
            cancel = new CancellationTokenSource();
            var message = new HttpRequestMessage(method, requestUrl);
            if (form != null) message.Content = new FormUrlEncodedContent(form);
            task = Run(message, cancel.Token);
            inFlight.Add(this);
            return operation;
        }

        static async Task<Answer> Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (message)
                using (var response = await client.SendAsync(message, token).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    int code = (int)response.StatusCode;
                    return new Answer
                    {
                        body = body,
                        error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null,
                    };
                }
            }
            catch (TaskCanceledException)
            {
                return new Answer { error = "Request timeout" };
            }
            catch (Exception e)
            {
                return new Answer { error = "Cannot connect to destination host (" + e.Message + ")" };
            }
        }

        void Apply(Answer answer)
        {
            error = answer.error;
            isError = answer.error != null;
            downloadHandler?.Receive(answer.body ?? new byte[0]);
            isDone = true;
        }

        /// <summary>Frame step: waits (up to 30 s) for the requests in flight and applies their answers.</summary>
        internal static void CompleteInFlight()
        {
            if (inFlight.Count == 0) return;
            var requests = inFlight.ToArray();
            inFlight.Clear();
            var tasks = Array.ConvertAll(requests, r => (Task)r.task);
            try { Task.WaitAll(tasks, TimeSpan.FromSeconds(30)); }
            catch (AggregateException) { }
            foreach (var r in requests)
            {
                if (r.task.IsCompletedSuccessfully) r.Apply(r.task.Result);
                else
                {
                    r.cancel.Cancel();
                    r.Apply(new Answer { error = "Request timeout" });
                }
            }
        }

        internal static void Reset()
        {
            foreach (var r in inFlight) r.cancel?.Cancel();
            inFlight.Clear();
        }

        public void Dispose()
        {
            if (!isDone && inFlight.Remove(this)) cancel?.Cancel();
        }
    }

    public class DownloadHandler
    {
        byte[] bytes;

        internal DownloadHandler() { }

        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);

        internal byte[] Bytes => bytes;

        internal virtual void Receive(byte[] data) => bytes = data;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string bundleName;
        AssetBundle bundle;
        bool read;

        internal DownloadHandlerAssetBundle(string url)
        {
            string path = url;
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            bundleName = path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1);
        }

        /// <summary>The downloaded bundle (named after the last URL segment), or null after an error.</summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (www == null || !www.isDone || www.isError || !(www.downloadHandler is DownloadHandlerAssetBundle h)) return null;
            if (!h.read)
            {
                h.read = true;
                h.bundle = h.Bytes == null ? null : AssetBundle.LoadFromMemory(h.Bytes);
                if (h.bundle != null) h.bundle.name = h.bundleName;
            }
            return h.bundle;
        }
    }
}
