// Stands in for the BestHTTP plug-in (BestHTTP.HTTPRequest, HTTPResponse, HTTPManager): real HTTP handed
// on to System.Net.Http. The request runs on a background task; its callbacks (finished, streamed
// fragments, progress) run on the main thread in the frame loop through UnityEngine.EngineHost.Post.
// Only 127.0.0.1 / localhost is reached: any other host fails as a connection error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPRequest
    {
        static readonly HttpRequestOptionsKey<HTTPRequest> OwnerKey = new HttpRequestOptionsKey<HTTPRequest>("BestHTTP.Request");
        /// <summary>
        /// Cookies are neither stored nor sent here (UseCookies is off), unlike BestHTTP, which
        /// keeps a cookie jar for its requests by default.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            UseCookies = false,
            ConnectCallback = ConnectAsync
        }) { Timeout = Timeout_Infinite };
        static TimeSpan Timeout_Infinite => System.Threading.Timeout.InfiniteTimeSpan;
        internal static int InFlight;

        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly OnRequestFinishedDelegate callback;

        public Uri Uri { get; private set; }
        public Uri CurrentUri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public bool IsKeepAlive { get; set; }
        public bool DisableCache { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public object Tag { get; set; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }
        public OnDownloadProgressDelegate OnProgress;
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; } = 4 * 1024;
        public bool EnableTimoutForStreaming { get; set; }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) : this(uri, methodType, true, false, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = CurrentUri = uri; MethodType = methodType; IsKeepAlive = isKeepAlive; DisableCache = disableCache; this.callback = callback;
        }

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void SetHeader(string name, string value) { headers[name] = value; }

        public HTTPRequest Send()
        {
            // The state goes straight to Processing, whereas BestHTTP's manager first marks a sent
            // request Queued.
            State = HTTPRequestStates.Processing;
            Interlocked.Increment(ref InFlight);
            Task.Run(RunAsync);
            return this;
        }

        public override string ToString() => MethodType + " " + CurrentUri + " (" + State + ")";

        async Task RunAsync()
        {
            // Fields make a url-encoded form body; a GET with fields goes out as a POST.
            HTTPMethods method = fields.Count > 0 && MethodType == HTTPMethods.Get ? HTTPMethods.Post : MethodType;
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), Uri);
            message.Options.Set(OwnerKey, this);
            if (fields.Count > 0)
                message.Content = new FormUrlEncodedContent(fields);
            foreach (var h in headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null && !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            if (DisableCache) message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
            if (!IsKeepAlive) message.Headers.ConnectionClose = true;

            var timeout = new CancellationTokenSource();
            if (!UseStreaming || EnableTimoutForStreaming) timeout.CancelAfter(Timeout);
            HTTPResponse response = null;
            try
            {
                using (var reply = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
                {
                    CurrentUri = reply.RequestMessage?.RequestUri ?? Uri;
                    response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase);
                    long length = reply.Content.Headers.ContentLength ?? 0, read = 0;
                    using (Stream body = await reply.Content.ReadAsStreamAsync(timeout.Token))
                    {
                        var all = new MemoryStream();
                        var fragment = new MemoryStream();
                        var buffer = new byte[64 * 1024];
                        int n;
                        while ((n = await body.ReadAsync(buffer, 0, buffer.Length, timeout.Token)) > 0)
                        {
                            read += n;
                            if (!UseStreaming) { all.Write(buffer, 0, n); continue; }
                            fragment.Write(buffer, 0, n);
                            if (fragment.Length >= StreamFragmentSize)
                            {
                                PostFragment(response, fragment.ToArray(), false, read, length);
                                fragment.SetLength(0);
                            }
                        }
                        if (UseStreaming)
                        {
                            PostFragment(response, fragment.Length > 0 ? fragment.ToArray() : null, true, read, length);
                            return;
                        }
                        response.Data = all.ToArray();
                    }
                }
                Finish(HTTPRequestStates.Finished, response, null);
            }
            catch (Exception ex)
            {
                // As BestHTTP does, a request that runs past its Timeout carries no exception.
                if (timeout.IsCancellationRequested) Finish(HTTPRequestStates.TimedOut, null, null);
                else if (FindInner<TimeoutException>(ex) != null) Finish(HTTPRequestStates.ConnectionTimedOut, null, ex);
                else Finish(HTTPRequestStates.Error, null, ex);
            }
            finally { message.Dispose(); timeout.Dispose(); }
        }

        void PostFragment(HTTPResponse response, byte[] fragment, bool last, long read, long length)
        {
            UnityEngine.EngineHost.Post(() =>
            {
                OnProgress?.Invoke(this, read, length);
                response.SetFragments(fragment == null ? new List<byte[]>() : new List<byte[]> { fragment }, last);
                Response = response;
                State = last ? HTTPRequestStates.Finished : HTTPRequestStates.Processing;
                Invoke(response);
            });
            if (last) Interlocked.Decrement(ref InFlight);
        }

        void Finish(HTTPRequestStates state, HTTPResponse response, Exception ex)
        {
            UnityEngine.EngineHost.Post(() =>
            {
                State = state; Response = response; Exception = ex;
                Invoke(response);
            });
            Interlocked.Decrement(ref InFlight);
        }

        // As BestHTTP does, an exception thrown by the callback is logged, not passed on.
        void Invoke(HTTPResponse response)
        {
            try { callback?.Invoke(this, response); }
            catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        }

        static T FindInner<T>(Exception ex) where T : Exception
        {
            for (; ex != null; ex = ex.InnerException) if (ex is T t) return t;
            return null;
        }

        // Opens the connection with the request's own ConnectTimeout; refuses hosts other than loopback.
        static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            string host = context.DnsEndPoint.Host;
            bool loopback = host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip));
            if (!loopback) throw new IOException("No network here except 127.0.0.1/localhost: " + host);
            context.InitialRequestMessage.Options.TryGetValue(OwnerKey, out var owner);
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (var connect = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                connect.CancelAfter(owner?.ConnectTimeout ?? TimeSpan.FromSeconds(20));
                try { await socket.ConnectAsync(context.DnsEndPoint, connect.Token); }
                catch (OperationCanceledException) when (!token.IsCancellationRequested) { socket.Dispose(); throw new TimeoutException("Connection timed out: " + context.DnsEndPoint); }
                catch { socket.Dispose(); throw; }
            }
            return new NetworkStream(socket, true);
        }
    }

    /// <summary>
    /// No response headers are kept, unlike BestHTTP's HTTPResponse, which carries the headers of
    /// the reply.
    /// </summary>
    public class HTTPResponse
    {
        List<byte[]> fragments;
        string text;
        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; internal set; }
        public bool IsStreamingFinished { get; private set; }
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;
        // Decoded on first read, so changes made to Data before then are seen.
        public string DataAsText => Data == null ? null : text ?? (text = Encoding.UTF8.GetString(Data));

        internal HTTPResponse(int statusCode, string message) { StatusCode = statusCode; Message = message; }

        internal void SetFragments(List<byte[]> list, bool last) { fragments = list; IsStreamingFinished = last; }

        // The fragments that arrived since the last callback; null once handed over.
        public List<byte[]> GetStreamedFragments()
        {
            var list = fragments; fragments = null;
            return list;
        }
    }

    public class GeneralStatistics
    {
        public int ActiveConnections;
    }

    public static class HTTPManager
    {
        /// <summary>
        /// The query flags are ignored. ActiveConnections counts requests that are sent and not yet
        /// finished, not open connections as in BestHTTP. A streamed request stops counting once
        /// its last fragment is posted.
        /// </summary>
        public static GeneralStatistics GetGeneralStatistics(Statistics.StatisticsQueryFlags queryFlags)
            => new GeneralStatistics { ActiveConnections = Volatile.Read(ref HTTPRequest.InFlight) };
    }
}

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags { Connections = 1, Cache = 2, Cookies = 4, All = Connections | Cache | Cookies }
}
