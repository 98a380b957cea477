/*
 * Wraps one native WebRTC peer connection, named by a random 20-letter id that every native call
 * passes along. The constructor creates the native connection at once and hands it five callback
 * delegates, held in readonly fields and GC handles so they stay reachable while native code can
 * call them. Signalling calls (offer, description, ICE candidate, close) run on thread-pool tasks,
 * while media sends, stats and video settings call native code directly. Once disposal starts,
 * every public call returns without doing anything. Native callbacks count themselves in
 * _activeCallbacks so Dispose can wait for them, and Dispose also waits for a pending close task
 * before releasing the native connection, the handles and the audio send buffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace WebRtcNativeSharp
{
    public class PeerConnection : IDisposable
    {
        /// <summary>
        /// Largest frame size, used only to compute the value GetMaxVideoBufferSize reports.
        /// </summary>
        private const int MAX_VIDEO_WIDTH = 1920;
        private const int MAX_VIDEO_HEIGHT = 1080;

        /// <summary>
        /// One 10 ms frame of 16-bit mono audio at 48 kHz: 480 samples times 2 bytes gives 960
        /// bytes, the only length either SendAudio overload accepts.
        /// </summary>
        private const int AUDIO_SEND_BUFFER_SIZE = 960;
        /// <summary>
        /// Upper bound on samples copied per audio callback; 9600 samples are 19,200 bytes, and
        /// anything larger is dropped.
        /// </summary>
        private const int MAX_AUDIO_RECEIVE_SAMPLES = 9600;

        private readonly string _id;
        /// <summary>
        /// Reused by every audio callback, so a handler that keeps Data must copy it before
        /// returning; the next callback overwrites it.
        /// </summary>
        private readonly Models.AudioEventArgs _audioReceiveEventArgs;
        /// <summary>
        /// Reused by every video callback; its Frame is overwritten each time.
        /// </summary>
        private readonly Models.VideoEventArgs _videoReceiveEventArgs;
        /// <summary>
        /// Held in fields so the garbage collector cannot reclaim the delegates while native code
        /// still holds function pointers made from them.
        /// </summary>
        private readonly Pinvoke.WebRtcLib.ConnectionStateCallback _connectionStateCallback;
        private readonly Pinvoke.WebRtcLib.DescriptionCallback _descriptionCallback;
        private readonly Pinvoke.WebRtcLib.IceCandidateCallback _iceCandidateCallback;
        private readonly Pinvoke.WebRtcLib.AudioCallback _audioCallback;
        private readonly Pinvoke.WebRtcLib.VideoCallback _videoCallback;
        private readonly int _maxVideoBufferSize;
        private readonly object _audioSendBufferPtrLock = new object();
        /// <summary>
        /// Unmanaged 960-byte buffer that both SendAudio overloads copy into; read and freed only
        /// under _audioSendBufferPtrLock, and set to zero once freed.
        /// </summary>
        private IntPtr _audioSendBufferPtr;
        private GCHandle[] _callbackHandles;
        /// <summary>
        /// Set by Dispose; checked by each public method, each queued task and EnterCallback to
        /// stop new native work.
        /// </summary>
        private volatile bool _disposed;
        /// <summary>
        /// Stays 0 until the first Dispose call swaps in 1, so disposal runs once even if the
        /// finalizer and an explicit Dispose race.
        /// </summary>
        private int _disposeClaimed;
        /// <summary>
        /// Latest task started by CloseConnection; Dispose waits up to CLOSE_WAIT_MS for it before
        /// DisposeConnection.
        /// </summary>
        private Task _closeTask;
        private const int CLOSE_WAIT_MS = 5000;

        /// <summary>
        /// Process-wide flag set when any instance skips DisposeConnection because a close had not
        /// finished; nothing here resets it.
        /// </summary>
        private static volatile bool _hasLeakedConnection = false;
        public static bool HasLeakedConnection => _hasLeakedConnection;
        /// <summary>
        /// Number of native callbacks currently running; Dispose waits until it reaches zero or 2
        /// seconds pass.
        /// </summary>
        private int _activeCallbacks;

        /// <summary>
        /// Raised by CreateOffer and lowered by CloseConnection; while it is zero or below, OnVideo
        /// drops frames and CloseConnection does nothing.
        /// </summary>
        private int _connectCounter;

        public event EventHandler<Models.ConnectionState> ConnectionStateChange;
        public event EventHandler<Models.DescriptionEventArgs> Description;
        public event EventHandler<Models.IceCandidateEventArgs> IceCandidate;
        public event EventHandler<Models.AudioEventArgs> AudioReceived;
        public event EventHandler<Models.VideoEventArgs> VideoReceived;

        /// <summary>
        /// The callback handles are allocated before CreateConnection, so native code never
        /// receives a delegate that only a local reference keeps alive.
        /// </summary>
        public PeerConnection()
        {
            _connectCounter = 0;

            _id = RandomStringGenerator.NextString(20);
            // Starts with room for 480 samples, one 10 ms frame at 48 kHz; OnAudio replaces it
            // with a larger array when a callback brings more.
            _audioReceiveEventArgs = new Models.AudioEventArgs()
            {
                Data = new short[480],
            };
            _videoReceiveEventArgs = new Models.VideoEventArgs();
            _connectionStateCallback = OnConnectionStateChange;
            _descriptionCallback = OnDescription;
            _iceCandidateCallback = OnIceCandidate;
            _audioCallback = OnAudio;
            _videoCallback = OnVideo;
            // Freed in Dispose under the same lock that SendAudio takes.
            _audioSendBufferPtr = Marshal.AllocHGlobal(AUDIO_SEND_BUFFER_SIZE);
            // The arguments are passed as (height, strideY, strideU, strideV): the I420 size of
            // 1920x1080, 3,110,400 bytes.
            _maxVideoBufferSize = I420DataSize(MAX_VIDEO_HEIGHT, MAX_VIDEO_WIDTH, MAX_VIDEO_WIDTH / 2, MAX_VIDEO_WIDTH / 2);
            _callbackHandles = new GCHandle[]
            {
                GCHandle.Alloc(_connectionStateCallback),
                GCHandle.Alloc(_descriptionCallback),
                GCHandle.Alloc(_iceCandidateCallback),
                GCHandle.Alloc(_audioCallback),
                GCHandle.Alloc(_videoCallback),
            };
            // The wrapper catches and traces native failures, so the constructor finishes even
            // when the native library is missing.
            Pinvoke.WebRtcLib.CreateConnection(_id, _connectionStateCallback, _descriptionCallback, _iceCandidateCallback, _audioCallback, _videoCallback);
            Trace.TraceInformation($"{nameof(PeerConnection)}.{nameof(PeerConnection)}(): {_id}");
        }

        public void SetConfiguration(Models.PeerConnectionConfig config)
        {
            if (this._disposed)
            {
                return;
            }
            Pinvoke.WebRtcLib.SetConfiguration(_id, ref config);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PeerConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Explicit Dispose and the finalizer both come here; only the explicit path waits for
        /// callbacks and the close task and calls DisposeConnection, and both then free the handles
        /// and the audio buffer unless the close wait times out, which returns before anything is
        /// freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The first caller swaps 0 for 1 and continues; any later caller gets 1 back and
            // returns.
            if (Interlocked.Exchange(ref _disposeClaimed, 1) != 0)
            {
                return;
            }
            Trace.TraceInformation($"{nameof(PeerConnection)}.{nameof(Dispose)}(disposing:{(disposing ? bool.TrueString : bool.FalseString)}): {_id}");
            // Set before waiting, so EnterCallback refuses new callbacks and queued tasks skip
            // their native calls.
            _disposed = true;
            if (disposing)
            {
                // Spin-wait for in-flight callbacks (bounded).
                var waitSw = Stopwatch.StartNew();
                // After 2000 ms the loop gives up and disposal goes on even if callbacks are still
                // running.
                while (Volatile.Read(ref _activeCallbacks) > 0 && waitSw.ElapsedMilliseconds < 2000)
                {
                    Thread.Sleep(1);
                }

                // Wait for native close to finish before DisposeConnection.
                var pendingClose = Volatile.Read(ref _closeTask);
                if (pendingClose != null)
                {
                    bool completed;
                    // A faulted or cancelled task throws AggregateException from Wait; it is
                    // counted as finished because it is no longer running.
                    try { completed = pendingClose.Wait(CLOSE_WAIT_MS); }
                    catch (AggregateException) { completed = true; }
                    if (!completed)
                    {
                        // Native close is still running; skip DisposeConnection.
                        Trace.TraceWarning($"{nameof(PeerConnection)}.{nameof(Dispose)}: native close still running after {CLOSE_WAIT_MS} ms, skipping DisposeConnection: {_id}");
                        // The native connection, callback handles and audio buffer all stay
                        // allocated, since native close work is still running against them.
                        _hasLeakedConnection = true;
                        return;
                    }
                }

                Pinvoke.WebRtcLib.DisposeConnection(_id);
            }
            if (_callbackHandles != null)
            {
                foreach (var handle in _callbackHandles)
                {
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
                _callbackHandles = null;
            }
            // The lock keeps a SendAudio on another thread from copying into the buffer while it
            // is freed.
            lock (this._audioSendBufferPtrLock)
            {
                if (_audioSendBufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_audioSendBufferPtr);
                    _audioSendBufferPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns true and counts the caller as active unless disposal has begun; every true
        /// result must be matched by one ExitCallback, which the callbacks do in finally.
        /// </summary>
        private bool EnterCallback()
        {
            if (_disposed)
            {
                return false;
            }
            Interlocked.Increment(ref _activeCallbacks);
            // Re-check to avoid racing with Dispose between the two checks.
            if (_disposed)
            {
                Interlocked.Decrement(ref _activeCallbacks);
                return false;
            }
            return true;
        }

        private void ExitCallback()
        {
            Interlocked.Decrement(ref _activeCallbacks);
        }

        /// <summary>
        /// Counts one connect attempt, then queues the native offer call and returns before it
        /// runs.
        /// </summary>
        public void CreateOffer(bool addAudio = true, bool addVideo = true)
        {
            if (_disposed)
            {
                return;
            }

            _connectCounter++;

            _ = Task.Run(() =>
            {
                // Checked again inside the task because Dispose may start between queuing and
                // running.
                if (!_disposed) Pinvoke.WebRtcLib.CreateOffer(_id, addAudio, addVideo);
            });
        }

        public void SetDescription(Models.DescriptionEventArgs description)
        {
            if (this._disposed)
            {
                return;
            }

            // description is captured by the closure, so Type and Sdp are read when the task runs,
            // not when this method is called.
            _ = Task.Run(() =>
            {
                if (!_disposed) Pinvoke.WebRtcLib.SetDescription(_id, description.Type, description.Sdp);
            });
        }

        public void SetIceCandidate(Models.IceCandidateEventArgs iceCandidate)
        {
            if (this._disposed)
            {
                return;
            }

            _ = Task.Run(() =>
            {
                if (!_disposed) Pinvoke.WebRtcLib.SetIceCandidate(_id, iceCandidate.SdpMid, iceCandidate.SdpMLineIndex, iceCandidate.Sdp);
            });
        }

        /// <summary>
        /// Accepts exactly 960 bytes; any other length is dropped without notice.
        /// </summary>
        public void SendAudio(byte[] data)
        {
            if (this._disposed)
            {
                return;
            }
            if (data.Length != AUDIO_SEND_BUFFER_SIZE)
            {
                return;
            }

            lock (_audioSendBufferPtrLock)
            {
                if (this._audioSendBufferPtr != IntPtr.Zero)
                {
                    Marshal.Copy(data, 0, this._audioSendBufferPtr, AUDIO_SEND_BUFFER_SIZE);
                    // The integers describe the buffer: 16 bits per sample, 48000 Hz, 1 channel,
                    // 480 frames.
                    Pinvoke.WebRtcLib.SendAudio(_id, this._audioSendBufferPtr, 16, 48000, 1, 480);
                }
            }
        }

        /// <summary>
        /// Accepts exactly 480 samples (480 × 2 = 960 bytes); other lengths are dropped.
        /// </summary>
        public void SendAudio(short[] data)
        {
            if (this._disposed)
            {
                return;
            }
            if (data.Length * 2 != AUDIO_SEND_BUFFER_SIZE)
            {
                return;
            }

            lock (_audioSendBufferPtrLock)
            {
                if (this._audioSendBufferPtr != IntPtr.Zero)
                {
                    // Marshal.Copy counts shorts here, so 480 elements fill all 960 bytes.
                    Marshal.Copy(data, 0, this._audioSendBufferPtr, data.Length);
                    Pinvoke.WebRtcLib.SendAudio(_id, this._audioSendBufferPtr, 16, 48000, 1, 480);
                }
            }
        }

        /// <summary>
        /// Passes the caller's pointer straight to native code without copying or checking it, so
        /// the memory must stay valid for the call.
        /// </summary>
        internal void SendVideo(IntPtr data, int dataSize, int width, int height, int stride, Models.VideoFormatType format, long timestampUs = 0)
        {
            if (this._disposed)
            {
                return;
            }

            Pinvoke.WebRtcLib.SendVideo(_id, data, dataSize, width, height, stride, format, timestampUs);
        }

        /// <summary>
        /// The four public Send...Video methods differ only in the format they pass to the same
        /// native call.
        /// </summary>
        public void SendI420Video(IntPtr data, int dataSize, int width, int height, int stride, long timestampUs = 0)
        {
            if (this._disposed)
            {
                return;
            }

            Pinvoke.WebRtcLib.SendVideo(_id, data, dataSize, width, height, stride, Models.VideoFormatType.I420, timestampUs);
        }

        public void SendNV12Video(IntPtr data, int dataSize, int width, int height, int stride, long timestampUs = 0)
        {
            if (this._disposed)
            {
                return;
            }

            Pinvoke.WebRtcLib.SendVideo(_id, data, dataSize, width, height, stride, Models.VideoFormatType.NV12, timestampUs);
        }

        public void SendI422Video(IntPtr data, int dataSize, int width, int height, int stride, long timestampUs = 0)
        {
            if (this._disposed)
            {
                return;
            }

            Pinvoke.WebRtcLib.SendVideo(_id, data, dataSize, width, height, stride, Models.VideoFormatType.I422, timestampUs);
        }

        public void SendUYVYVideo(IntPtr data, int dataSize, int width, int height, int stride, long timestampUs = 0)
        {
            if (this._disposed)
            {
                return;
            }

            Pinvoke.WebRtcLib.SendVideo(_id, data, dataSize, width, height, stride, Models.VideoFormatType.UYVY, timestampUs);
        }

        /// <summary>
        /// Returns default stats after disposal; if the native call fails the wrapper traces it and
        /// the default-initialised values are returned unchanged.
        /// </summary>
        public Models.WebRtcStats GetStats()
        {
            if (this._disposed)
            {
                return default(Models.WebRtcStats);
            }

            Models.InboundAudioStats inboundAudio = default;
            Models.InboundVideoStats inboundVideo = default;
            Models.OutboundAudioStats outboundAudio = default;
            Models.OutboundVideoStats outboundVideo = default;
            Pinvoke.WebRtcLib.GetStats(_id, ref inboundAudio, ref inboundVideo, ref outboundAudio, ref outboundVideo);
            return new Models.WebRtcStats()
            {
                InboundAudioStats = inboundAudio,
                InboundVideoStats = inboundVideo,
                OutboundAudioStats = outboundAudio,
                OutboundVideoStats = outboundVideo,
            };
        }

        public void RequestRefreshFrame()
        {
            if (this._disposed)
            {
                return;
            }
            Pinvoke.WebRtcLib.RequestRefreshFrame(_id);
        }

        public void ScaleDownSendVideo(bool set)
        {
            if (this._disposed)
            {
                return;
            }
            Pinvoke.WebRtcLib.ScaleDownSendVideo(_id, set);
        }

        public void ScaleDownReceivedVideo(bool set)
        {
            if (this._disposed)
            {
                return;
            }
            Pinvoke.WebRtcLib.ScaleDownReceivedVideo(_id, set);
        }

        public void SetVideoReceiveFormat(Models.VideoFormatType format)
        {
            if (this._disposed)
            {
                return;
            }
            Pinvoke.WebRtcLib.SetVideoReceiveFormat(_id, format);
        }

        /// <summary>
        /// Each call uses up one CreateOffer count; with none left, or after disposal, it only
        /// traces that it skipped.
        /// </summary>
        public void CloseConnection()
        {
            if (this._disposed || this._connectCounter <= 0)
            {
                Trace.TraceInformation($"Skipped {nameof(PeerConnection)}.{nameof(CloseConnection)}(): {_id}");
                return;
            }
            this._connectCounter--;

            Trace.TraceInformation($"{nameof(PeerConnection)}.{nameof(CloseConnection)}(): {_id}");

            // Stored so Dispose can wait on it; a second close replaces the stored task, so only
            // the latest one is waited for.
            Volatile.Write(ref _closeTask, Task.Run(() =>
            {
                if (!_disposed) Pinvoke.WebRtcLib.CloseConnection(_id);
            }));
        }

        public int GetMaxVideoBufferSize()
        {
            return this._maxVideoBufferSize;
        }

        /// <summary>
        /// Y plane is strideY × height, each chroma plane its stride × half the height rounded up:
        /// 1920×1080 + (960+960)×540 = 3,110,400; for height 5 the chroma planes get (5+1)/2 = 3
        /// rows.
        /// </summary>
        private static int I420DataSize(int height, int strideY, int strideU, int strideV)
        {
            return strideY * height + (strideU + strideV) * ((height + 1) / 2);
        }

        /// <summary>
        /// Queues the handler on the thread pool, so it never runs on the native thread and the
        /// callback count covers only the queuing; the int is cast to ConnectionState without a
        /// range check.
        /// </summary>
        private void OnConnectionStateChange(int connectionState)
        {
            if (!EnterCallback())
            {
                return;
            }
            try
            {
                Task.Run(() =>
                {
                    ConnectionStateChange?.Invoke(this, (Models.ConnectionState)connectionState);
                });
            }
            finally
            {
                ExitCallback();
            }
        }

        private void OnDescription(string type, string sdp)
        {
            if (!EnterCallback())
            {
                return;
            }
            try
            {
                // A new args object per event, unlike audio and video, because the handler runs
                // later on another thread.
                var eventArgs = new Models.DescriptionEventArgs()
                {
                    Type = type,
                    Sdp = sdp,
                };
                Task.Run(() =>
                {
                    Description?.Invoke(this, eventArgs);
                });
            }
            finally
            {
                ExitCallback();
            }
        }

        private void OnIceCandidate(string sdpMid, int sdpMLineIndex, string sdp)
        {
            if (!EnterCallback())
            {
                return;
            }
            try
            {
                var eventArgs = new Models.IceCandidateEventArgs()
                {
                    SdpMid = sdpMid,
                    SdpMLineIndex = sdpMLineIndex,
                    Sdp = sdp,
                };
                Task.Run(() =>
                {
                    IceCandidate?.Invoke(this, eventArgs);
                });
            }
            finally
            {
                ExitCallback();
            }
        }

        /// <summary>
        /// Unlike the signalling callbacks, runs handlers synchronously on the native thread with
        /// one reused args object.
        /// </summary>
        private void OnAudio(IntPtr dataPtr, int size)
        {
            if (!EnterCallback())
            {
                return;
            }
            try
            {
                // size is in bytes: 960 gives 480 samples, and an odd byte count drops the last
                // byte.
                int numSamples = size / sizeof(short);
                if (numSamples <= 0)
                {
                    return;
                }
                if (numSamples > MAX_AUDIO_RECEIVE_SAMPLES)
                {
                    // Ignore unexpectedly large packets to keep the copy bounded.
                    return;
                }
                // E.g. 1920 bytes gives 960 samples and replaces the 480-sample array; it never
                // shrinks, so Data.Length can exceed the valid samples.
                if (numSamples > _audioReceiveEventArgs.Data.Length)
                {
                    _audioReceiveEventArgs.Data = new short[numSamples];
                }
                Marshal.Copy(dataPtr, _audioReceiveEventArgs.Data, 0, numSamples);
                // Size keeps the byte count, not the sample count.
                _audioReceiveEventArgs.Size = size;

                var handler = AudioReceived;
                if (handler == null)
                {
                    return;
                }

                handler(this, _audioReceiveEventArgs);
            }
            finally
            {
                ExitCallback();
            }
        }

        /// <summary>
        /// Copies the frame into the reused args and raises VideoReceived on the native thread.
        /// </summary>
        private void OnVideo(ref Models.VideoFrame frame)
        {
            if (!EnterCallback())
            {
                return;
            }
            try
            {
                if (_connectCounter <= 0)
                {
                    return;
                }
                _videoReceiveEventArgs.Frame = frame;

                var handler = VideoReceived;
                if (handler == null)
                {
                    return;
                }

                handler(this, _videoReceiveEventArgs);
            }
            finally
            {
                ExitCallback();
            }
        }
    }
}
