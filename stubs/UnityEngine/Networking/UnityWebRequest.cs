// Stands in for UnityEngine.Networking.UnityWebRequest: a POST handed in-process to the game's
// server stand-in (GameServer); no sockets, no host names resolved.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class UploadHandler
    {
        public byte[] data { get; internal set; }
        public string contentType { get; set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> theHeaders = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            result = Result.InProgress;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST);
            request.uploadHandler = new UploadHandler { data = formData.data, contentType = formData.headers["Content-Type"] };
            request.downloadHandler = new DownloadHandler();
            request.SetRequestHeader("Content-Type", request.uploadHandler.contentType);
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            theHeaders[name] = value;
        }

        /// <summary>
        /// Hands the request to GameServer.Handle and finishes before returning, so isDone is
        /// already true on the returned operation, unlike Unity, which sends asynchronously. A
        /// second call returns at once with the first result, whereas Unity refuses to send a
        /// request twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            if (isDone)
                return operation;

            GameServer.Response response = GameServer.Handle(method, url, new Dictionary<string, string>(theHeaders),
                uploadHandler != null ? uploadHandler.data : null);

            if (response == null)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            else
            {
                responseCode = response.status;
                if (downloadHandler != null)
                    downloadHandler.data = Encoding.UTF8.GetBytes(response.text ?? string.Empty);
                if (response.status >= 400)
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + response.status;
                }
                else
                {
                    result = Result.Success;
                }
            }
            isDone = true;
            return operation;
        }

        /// <summary>
        /// Frees nothing here, whereas in Unity it releases the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
