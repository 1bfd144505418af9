// Stand-in of Unity's networking part (UnityEngine.Networking): a real HTTP GET on a background thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.downloadProgress;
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

        private volatile bool mDone;
        private long mRead;
        private long mLength = -1;
        private HttpWebRequest mRequest;

        public string url { get; set; }
        // En secondes ; 0 ou int.MaxValue : pas de limite
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone => mDone;

        public float downloadProgress
        {
            get
            {
                if (mDone)
                {
                    return 1f;
                }
                long lLength = Interlocked.Read(ref mLength);
                return lLength > 0 ? Mathf.Clamp01(Interlocked.Read(ref mRead) / (float)lLength) : 0f;
            }
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            result = Result.InProgress;
            // Unity runs the transfer inside the engine; this stub starts a background thread for
            // each call, and that thread writes result, responseCode and error before it sets
            // mDone.
            Thread lThread = new Thread(Download);
            lThread.IsBackground = true;
            lThread.Start();
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        private void Download()
        {
            try
            {
                mRequest = (HttpWebRequest)WebRequest.Create(url);
                int lMs = timeout <= 0 || timeout >= int.MaxValue / 1000 ? Timeout.Infinite : timeout * 1000;
                mRequest.Timeout = lMs;
                mRequest.ReadWriteTimeout = lMs;
                HttpWebResponse lResponse;
                try
                {
                    lResponse = (HttpWebResponse)mRequest.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    lResponse = (HttpWebResponse)e.Response;
                }
                using (lResponse)
                {
                    responseCode = (long)lResponse.StatusCode;
                    Interlocked.Exchange(ref mLength, lResponse.ContentLength);
                    MemoryStream lBody = new MemoryStream();
                    using (Stream lStream = lResponse.GetResponseStream())
                    {
                        byte[] lBuffer = new byte[65536];
                        int lCount;
                        while ((lCount = lStream.Read(lBuffer, 0, lBuffer.Length)) > 0)
                        {
                            lBody.Write(lBuffer, 0, lCount);
                            Interlocked.Add(ref mRead, lCount);
                        }
                    }
                    downloadHandler.data = lBody.ToArray();
                    if (responseCode >= 200 && responseCode < 300)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + lResponse.StatusDescription;
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            mDone = true;
        }

        public void Dispose()
        {
            if (!mDone && mRequest != null)
            {
                mRequest.Abort();
            }
        }
    }
}
