// The engine's stand-in: web requests, made with .NET's HTTP client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Host;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        static readonly HttpClient msOClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> mOHeaders = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation mOOperation;
        volatile bool mbFinished;

        internal UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        string url { get; }
        string method { get; }
        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value) { mOHeaders[name] = value; }

        /// <summary>Starts the request; the operation finishes on the first frame after the answer arrived.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this again on a request that was already sent hands back the same operation
            // in this stub. Unity instead throws an InvalidOperationException saying the request
            // has already been sent.
            if (mOOperation != null) return mOOperation;
            mOOperation = new UnityWebRequestAsyncOperation(this);
            Task.Run(fRun);
            Engine.fTrack(mOOperation, () => mbFinished);
            return mOOperation;
        }

        async Task fRun()
        {
            try
            {
                Uri lOUri = new Uri(url);
                byte[] laData;
                if (lOUri.IsFile)
                {
                    laData = await File.ReadAllBytesAsync(lOUri.LocalPath);
                    responseCode = 0;
                }
                else
                {
                    using CancellationTokenSource lOCancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                    using HttpRequestMessage lORequest = new HttpRequestMessage(new HttpMethod(method), lOUri);
                    foreach (KeyValuePair<string, string> lO in mOHeaders) lORequest.Headers.TryAddWithoutValidation(lO.Key, lO.Value);
                    using HttpResponseMessage lOResponse = await msOClient.SendAsync(lORequest, lOCancel.Token);
                    responseCode = (long)lOResponse.StatusCode;
                    laData = await lOResponse.Content.ReadAsByteArrayAsync(lOCancel.Token);
                    if (!lOResponse.IsSuccessStatusCode)
                    {
                        downloadHandler?.fReceive(laData, url);
                        error = "HTTP/1.1 " + responseCode + " " + lOResponse.ReasonPhrase;
                        result = Result.ProtocolError;
                        return;
                    }
                }
                if (downloadHandler != null && !downloadHandler.fReceive(laData, url))
                {
                    error = "The downloaded data could not be processed.";
                    result = Result.DataProcessingError;
                    return;
                }
                result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                error = "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception lOException)
            {
                error = lOException.Message;
                result = Result.ConnectionError;
            }
            finally
            {
                mbFinished = true;
            }
        }

        /// <summary>
        /// Disposing does nothing here. In Unity, Dispose aborts a request that is still running
        /// and releases its handlers. In this stub the background task runs on to the end.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest pORequest) { webRequest = pORequest; }

        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] maData = new byte[0];

        public string text => Encoding.UTF8.GetString(maData);

        internal virtual bool fReceive(byte[] paData, string psUrl)
        {
            maData = paData ?? new byte[0];
            return true;
        }

        public void Dispose() { }
    }

    /// <summary>Keeps a clip whose length is read from the WAV or Ogg Vorbis file; nothing is decoded.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType meType;
        AudioClip mOClip;
        float mfLength = -1f;
        string msName;

        internal DownloadHandlerAudioClip(string url, AudioType audioType) { meType = audioType; }

        /// <summary>
        /// The compressed flag is stored but never read in this stub. In Unity it chooses whether
        /// the downloaded clip is kept compressed in memory.
        /// </summary>
        public bool compressed { get; set; }
        /// <summary>Made on first use, on the frame's thread.</summary>
        internal AudioClip audioClip
        {
            get
            {
                if (mOClip == null && mfLength >= 0f) mOClip = new AudioClip(msName, mfLength);
                return mOClip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www?.downloadHandler as DownloadHandlerAudioClip)?.audioClip;

        internal override bool fReceive(byte[] paData, string psUrl)
        {
            base.fReceive(paData, psUrl);
            float lfLength = meType == AudioType.WAV ? AudioLength.Wav(paData) : AudioLength.Ogg(paData);
            if (lfLength < 0f) return false;
            msName = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(new Uri(psUrl).AbsolutePath));
            mfLength = lfLength;
            return true;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }

    internal static class AudioLength
    {
        /// <summary>Seconds of a RIFF WAVE file, or -1 when it is not one.</summary>
        public static float Wav(byte[] pa)
        {
            if (pa.Length < 12 || Encoding.ASCII.GetString(pa, 0, 4) != "RIFF" || Encoding.ASCII.GetString(pa, 8, 4) != "WAVE") return -1f;
            int liAt = 12, liByteRate = 0;
            while (liAt + 8 <= pa.Length)
            {
                string lsId = Encoding.ASCII.GetString(pa, liAt, 4);
                int liSize = BitConverter.ToInt32(pa, liAt + 4);
                if (lsId == "fmt " && liAt + 20 <= pa.Length) liByteRate = BitConverter.ToInt32(pa, liAt + 16);
                if (lsId == "data") return liByteRate > 0 ? Math.Min(liSize, pa.Length - liAt - 8) / (float)liByteRate : -1f;
                liAt += 8 + liSize + (liSize & 1);
            }
            return -1f;
        }

        /// <summary>Seconds of an Ogg Vorbis file: the last page's sample position over the rate, or -1.</summary>
        public static float Ogg(byte[] pa)
        {
            if (pa.Length < 64 || Encoding.ASCII.GetString(pa, 0, 4) != "OggS") return -1f;
            int liRate = 0;
            for (int i = 0; i + 16 < pa.Length && i < 4096; i++)
            {
                if (pa[i] == 1 && Encoding.ASCII.GetString(pa, i + 1, 6) == "vorbis")
                {
                    liRate = BitConverter.ToInt32(pa, i + 12);
                    break;
                }
            }
            if (liRate <= 0) return -1f;
            for (int i = pa.Length - 27; i >= 0; i--)
            {
                if (pa[i] == (byte)'O' && pa[i + 1] == (byte)'g' && pa[i + 2] == (byte)'g' && pa[i + 3] == (byte)'S')
                {
                    long llSamples = BitConverter.ToInt64(pa, i + 6);
                    return llSamples > 0 ? llSamples / (float)liRate : -1f;
                }
            }
            return -1f;
        }
    }
}
