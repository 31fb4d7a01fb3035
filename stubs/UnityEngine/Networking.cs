// A stand-in for the Unity engine's web requests: each request is sent for real over HTTP and has
// finished when SendWebRequest returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";

        /// <summary>
        /// Unlike Unity's, this enum has no DataProcessingError, so no request ends in that state
        /// here.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly string method;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// The same request can be sent again here, whereas Unity throws when SendWebRequest is
        /// called a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            message.Content = new ByteArrayContent(uploadHandler != null ? uploadHandler.data : new byte[0]);
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            string text = string.Empty;
            try
            {
                using (HttpResponseMessage response = client.Send(message))
                {
                    text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                    int status = (int)response.StatusCode;
                    result = status >= 400 ? Result.ProtocolError : Result.Success;
                    error = status >= 400 ? "HTTP/1.1 " + status + " " + response.ReasonPhrase : null;
                }
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }

            if (downloadHandler != null)
            {
                downloadHandler.text = text;
            }
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Lets go of the handlers, as the engine does; the HTTP response was released when the
        /// request finished.
        /// </summary>
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = string.Empty;
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
