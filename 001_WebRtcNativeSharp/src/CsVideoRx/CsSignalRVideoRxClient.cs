using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CsWebRtcReceiver;
using CsWebRtcReceiver.Models;
using WebRtcNativeSharp;
using WebRtcNativeSharp.Models;
using WebRtcNativeSharp.Pinvoke;
using System.Timers;

namespace CsVideoRx
{
    public class CsSignalRVideoRxClient : IDisposable
    {
        #region Variables
        /// <summary>
        /// Set by the constructor. All line-index bounds checks and the SignalRClient line count
        /// use this instance's value.
        /// </summary>
        private short _maxWebRtcClients = 16;      //  maximum numbers of webrtc client instances, when you use all instances too many memroy is used
        #region Task and Timer Control

        // Task and Timer Control
        private Task _task;
        /// <summary>
        /// This guards _task and the Canceling event, so a cancel always hits the event of the run
        /// that is current at that moment.
        /// </summary>
        private readonly object _lockTask = new object();
        /// <summary>
        /// Monotonically increasing id of the current RunAsync. The control properties
        /// (_running/_starting/_signalRClient/...) always reflect the CURRENT run; an
        /// abandoned (timed-out) old run must not write them back anymore.
        /// </summary>
        private int _runGeneration;
        /// <summary>
        /// This guards the run flags, the connection parameters and _runGeneration. IsCurrentRun
        /// takes it, so nothing that can block (native close, network) may run while it is held.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>Upper bound for one SignalRClient.Disconnect() call.</summary>
        private const int DISCONNECT_TIMEOUT_MS = 5000;
        /// <summary>How long Stop(bWait) waits for the old task to cancel before
        /// abandoning it. The signaling connection may hang for ~15 s (transport
        /// shutdown timeout) or even indefinitely (fast retry loop against a dying
        /// Cloud Run peer), which used to freeze the caller (e.g. the sender's
        /// OnStop handler) completely.</summary>
        private const int STOP_WAIT_MS = 1000;
        /// <summary>Upper bound for connect/setup operations (connect, set client
        /// name/lines) against a possibly dead cloud server.</summary>
        private const int START_TIMEOUT_MS = 20000;
        /// <summary>Timeout for the NON-real-time operations of the teardown
        /// (DisposeWebRtcClients after a full session, waiting on OnStop's pending
        /// disposals and SignalRClient dispose). Only Dispose() (plugin shutdown)
        /// waits with this, and app shutdown has plenty of time.</summary>
        private const int SHUTDOWN_WAIT_MS = 5000;

        #endregion

        #region RxVideo CS Event handle

        // RxVidaeo CS Event handle
        public delegate void RxVideoEventHandler(object sender, RxVideoEventArgs e);
        public delegate void RxVideoSendMsgEventHandler(int nMsgType, int nMsg, uint uCode, string strMessage);

        /// <summary>
        /// This is the frame payload of RxVideoHandler. The byte-array constructor leaves
        /// VideoDataPtr at IntPtr.Zero, and the pointer constructor leaves VideoData null.
        /// </summary>
        public class RxVideoEventArgs : EventArgs
        {
            private int _videoDataLength;

            // Constructor for byte array version
            public RxVideoEventArgs(short lineIndex, bool isNdiOutput, VideoFormatType format, int width, int height, int strideY, int strideU, int strideV, byte[] videoData, long timestamp)
            {
                this.Format = format;
                this.VideoData = videoData;
                this.VideoDataPtr = IntPtr.Zero;
                _videoDataLength = 0;
                this.LineIndex = lineIndex;
                this.Timestamp = timestamp;
                this.IsNdiOutput = isNdiOutput;

                this.Width = width;
                this.Height = height;
                this.StrideY = strideY;
                this.StrideU = strideU;
                this.StrideV = strideV;
            }

            // Constructor for IntPtr version
            public RxVideoEventArgs(short lineIndex, bool isNdiOutput, VideoFormatType format, int width, int height, int strideY, int strideU, int strideV, IntPtr videoDataPtr, int videoDataSize, long timestamp)
            {
                this.Format = format;
                this.VideoData = null;
                this.VideoDataPtr = videoDataPtr;
                this.VideoDataLength = videoDataSize;
                this.LineIndex = lineIndex;
                this.Timestamp = timestamp;
                this.IsNdiOutput = isNdiOutput;

                this.Width = width;
                this.Height = height;
                this.StrideY = strideY;
                this.StrideU = strideU;
                this.StrideV = strideV;
            }

            // Property for byte array data (encoded on-demand)
            public byte[] VideoData { get; private set; }

            // Property for base64 encoded data (deserialized on-demand)
            public string Base64StrVideoData
            {
                // This needs the byte-array version, because pointer-based args carry no array
                // here.
                get { return Convert.ToBase64String(VideoData); }
                private set { VideoData = Convert.FromBase64String(value); }
            }

            // Property for IntPtr to video data
            public IntPtr VideoDataPtr { get; private set; }

            // Additional properties
            public int VideoDataLength
            {
                // An array reports its own length; the stored size is used only when no array is
                // set.
                get { return VideoData != null ? VideoData.Length : this._videoDataLength; }
                private set { this._videoDataLength = value; }
            }
            public short LineIndex { get; private set; }
            public long Timestamp { get; private set; }
            public bool IsNdiOutput { get; private set; }

            public VideoFormatType Format { get; private set; }

            public int Width { get; private set; }

            public int Height { get; private set; }

            /// <summary>
            /// Y-Plane Stride in Bytes
            /// </summary>
            public int StrideY { get; private set; }

            /// <summary>
            /// U-Plane Stride in Bytes
            /// </summary>
            public int StrideU { get; private set; }

            /// <summary>
            /// V-Plane Stride in Bytes
            /// </summary>
            public int StrideV { get; private set; }

            // Method to get data as byte array (no conversion needed)
            public bool GetVideoDataArray(out byte[] videoData, out long timestamp)
            {
                videoData = VideoData;
                timestamp = Timestamp;
                // This is false for pointer-based args, so callers can fall back to
                // GetVideoDataPtr.
                return VideoData != null;
            }

            // Method to get data as IntPtr (direct pointer access)
            public bool GetVideoDataPtr(out IntPtr videoDataPtr, out int videoDataLength, out long timestamp)
            {
                videoDataPtr = VideoDataPtr;
                videoDataLength = VideoDataLength;
                timestamp = Timestamp;
                // This returns true for either version. For byte-array args the pointer is
                // IntPtr.Zero, so callers must check it before reading.
                return true; // Always has IntPtr data if constructed properly
            }
        }
        /// <summary>
        /// Occurs when Event is received.
        /// </summary>
        public event RxVideoEventHandler RxVideoHandler
        {
            add { _RxVideoHandler += value; }
            remove { _RxVideoHandler -= value; }
        }
        /// <summary>
        /// Remove All Events to RxVideo. 
        /// </summary>
        public void RemoveAllRxVideoHandler()
        {
            // This clears the message subscribers as well as the video ones.
            _RxVideoHandler = null;
            _SendMsgHandler = null;
        }
        private event RxVideoEventHandler _RxVideoHandler;

        /// <summary>
        /// Occurs when SendMsg is sent
        /// </summary>
        public event RxVideoSendMsgEventHandler SendMsgHandler
        {
            add { _SendMsgHandler += value; }
            remove { _SendMsgHandler -= value; }
        }
        private event RxVideoSendMsgEventHandler _SendMsgHandler;

        #endregion

        #region Documents RxLatencyClient

        // Documents RxLatencyClient
        public bool IsLastVideoRxTimeout()
        {
            // With _videoRxTimeout at 600,000 ms, this turns true ten minutes after the last
            // delivered frame or the last restart.
            return (DateTime.UtcNow - _lastVideoRxTime).TotalMilliseconds >= _videoRxTimeout;
        }
        /// <summary>
        /// This Flag is True when the Native library is Initialized in this sessions
        /// The Native library cannot be Terminated because this cannot be Initialized more than once
        /// So we cannot Terminated in the dispose on the class.
        /// </summary>
        public bool WebRtcLibInitialized { get; private set; }
        /// <summary>
        /// Returns whether the "RunAsync" method is running or not.
        /// </summary>
        public bool Running
        {
            get
            {
                bool running = false;
                lock (_lock)
                {
                    running = _running;
                }
                return running;
            }
            protected set
            {
                lock (_lock)
                {
                    _running = value;
                }
            }
        }

        public bool Starting
        {
            get
            {
                bool starting = false;
                bool running = false;
                lock (_lock)
                {
                    starting = _starting;
                    running = _running;
                }
                // This reports false once the run is up, so a caller never sees Starting and
                // Running true at the same time.
                return (starting && !running);
            }
            protected set
            {
                lock (_lock)
                {
                    _starting = value;
                }
            }
        }
        /// <summary>
        /// Sets the starting flag - this call is Atomic!
        /// When the method returns true you can be sure that noone else is starting, 
        /// when the method returns false noone else can use this instance.
        /// </summary>
        /// <returns></returns>
        public bool SetStartingOrLeave()
        {
            bool alreadyStartning = false;
            lock (_lock)
            {
                // Check and set happen under one lock, so two concurrent callers never both get
                // true.
                alreadyStartning = _starting || _running;
                if (!alreadyStartning)
                {
                    _starting = true;
                }
            }
            return !alreadyStartning;
        }

        /// <summary>
        /// Returns whether the "RunAsync" method should be running or not
        /// because the streaming is active.
        /// </summary>
        public bool ShouldBeRunning
        {
            get
            {
                // This is also false once no frame arrived for _videoRxTimeout. A silent session
                // counts as not wanted until ReStartRxVideoClient resets the receive time.
                return _enableVideo && !string.IsNullOrEmpty(_sMcsApiAddress) && !string.IsNullOrEmpty(_sMcsDeviceName) && !IsLastVideoRxTimeout();
            }
        }

        /// <summary>
        /// Cs Lines Area.
        /// </summary>
        private uint _lineFlags = 0;
        public uint LineFlags
        {
            get
            {
                uint line;
                lock (_lock)
                {
                    line = _lineFlags;
                }
                return line;
            }
            protected set
            {
                lock (_lock)
                {
                    _lineFlags = value;
                }
            }
        }

        /// <summary>
        /// Convert _lineFlags(uint) to Line(Array).
        /// </summary>
        public List<short> Lines
        {
            get
            {
                uint lineFlags = LineFlags;
                short lMax = 32;
                List<short> lines = new List<short>();
                for (short L = 0; L < lMax; L++)
                {
                    if ((lineFlags & (1 << L)) != 0)
                    {
                        lines.Add(L);
                    }
                }
                return (lines);
            }
        }

        /// <summary>
        /// Url.
        /// </summary>
        protected string _url = null;
        public string Url
        {
            get
            {
                string url;
                lock (_lock)
                {
                    url = _url;
                }
                return url;
            }
            protected set
            {
                lock (_lock)
                {
                    _url = value;
                }
            }
        }
        /// <summary>
        /// ClientName.
        /// </summary>
        protected string _clientName = null;
        /// <summary>
        /// Method to get/set Client Name.
        /// </summary>
        public string ClientName
        {
            get
            {
                string client;
                lock (_lock)
                {
                    client = _clientName;
                }
                return client;
            }
            protected set
            {
                lock (_lock)
                {
                    _clientName = value;
                }
            }
        }
        /// <summary>
        /// Device Name.
        /// </summary>
        protected string _deviceName = null;
        /// <summary>
        /// Method to get/set Device Name.
        /// </summary>
        public string DeviceName
        {
            get
            {
                string device;
                lock (_lock)
                {
                    device = _deviceName;
                }
                return device;
            }
            protected set
            {
                lock (_lock)
                {
                    _deviceName = value;
                }
            }
        }

        /// <summary>
        /// StudioIndex.
        /// </summary>
        protected int _studioIndex = -1;
        /// <summary>
        /// Method to get/set Studio Name.
        /// </summary>
        public int Studio
        {
            get
            {
                int index = 0;
                lock (_lock)
                {
                    // Studio is one-based over the zero-based _studioIndex. The default index -1
                    // reads as 0, and index 2 reads as 3.
                    index = _studioIndex + 1;
                }
                return index;
            }
            set
            {
                // other than 0
                lock (_lock)
                {
                    // Setting 3 stores index 2, and setting 0 stores -1, the unset value.
                    _studioIndex = value - 1;
                }
            }
        }

        /// <summary>
        /// Method to get/set Studio Index Name.
        /// </summary>
        public int StudioIndex
        {
            // get 0~N
            get { return _studioIndex; }
            // set 0~N
            set { _studioIndex = value; }
        }

        /// <summary>
        /// Causes tasks executing in the thread block to cancel.
        /// </summary>
        public ManualResetEvent Canceling { get; private set; }
        private void SignalCancel()
        {
            lock (_lockTask)
            {
                Canceling.Set();
            }
        }

        #endregion

        /// <summary>
        /// Timeout for receiving video.
        /// </summary>
        protected readonly long _videoRxTimeout = (10 * 60 * 1000);  // Need to set by packet arrive intervals.
        /// <summary>
        /// Timer for receiving video timeout.
        /// When running normally, the video acquisition time is resetting at regular intervals. 
        /// If it is abnormal, the video acquisition time is not updated and the processing to stop TP is executed
        /// </summary>
        protected System.Timers.Timer _timerTimeoutVideoRx = new System.Timers.Timer();
        /// <summary>
        /// This is written by the frame callback and read by the timer thread and the public
        /// checks.
        /// </summary>
        protected DateTime _lastVideoRxTime;

        /// <summary>
        /// Running Flag.
        /// </summary>
        private bool _running = false;
        private bool _starting = false;
        /// <summary>
        /// Enable video flag.
        /// </summary>
        protected bool _enableVideo;
        /// <summary>
        /// Cs Line Mask: 0bit=mainline, 31bit max, attatched lines to String
        /// </summary>
        protected uint _csLineMask;

        /// <summary>
        /// API address.
        /// </summary>
        protected string _sMcsApiAddress;
        /// <summary>
        /// Device Name.
        /// </summary>
        protected string _sMcsDeviceName;

        /// <summary>
        /// Is Accept insecure certificates.
        /// </summary>
        protected bool _acceptInsecureCertificates;

        /// <summary>
        /// SignalR Client for signaling.
        /// </summary>
        protected SignalRClient _signalRClient;
        /// <summary>
        /// WebRtc Client for RxTxMedia.
        /// </summary>
        private WebRtcClient[] _webRtcClient;
        /// <summary>
        /// Lock object for the pending client dispose tasks (they can be started
        /// before the previous run's teardown - see OnStop).
        /// </summary>
        private readonly List<Task> _pendingClientDisposals = new List<Task>();
        /// <summary>
        /// Settings
        /// </summary>
        private HybridClientWebRtcSettings _webRtcSettings;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public CsSignalRVideoRxClient(short maxWebRtcClients)
        {
            // Task and Timer Control
            this._task = null;
            // This is a placeholder until RunAsync installs a fresh event per run. A cancel
            // signalled before the first run lands here and does not affect later runs.
            this.Canceling = new ManualResetEvent(false);
            this.WebRtcLibInitialized = false;

            // RxVideoCs state
            this._running = false;

            // Line Initialize
            this._lineFlags = 0;

            // Connection parameter initialize
            this._url = null;
            this._deviceName = null;
            this._clientName = null;
            this._studioIndex = -1;

            // 
            this._timerTimeoutVideoRx.Elapsed += new ElapsedEventHandler(OnTimeoutVideoRx);
            // The timer checks once a minute, so with the 10-minute receive timeout the stop
            // happens 10 to 11 minutes after the last frame. It only runs while a run is
            // connected.
            this._timerTimeoutVideoRx.Interval = 60 * 1000; // 60 seconds
            this._timerTimeoutVideoRx.AutoReset = true;
            this._timerTimeoutVideoRx.Enabled = false;
            this._lastVideoRxTime = DateTime.UtcNow;

            // WebRtcClient clear
            this._webRtcClient = null;
            // A value of 0 or less leaves the client array null, which makes every line operation
            // a no-op.
            _maxWebRtcClients = maxWebRtcClients;
            // The native library is initialized here already, but only the empty per-line array is
            // allocated; clients are created on OnStart.
            CreateWebRtcClients(maxWebRtcClients);

            // 
            this._signalRClient = null;

        }

        /// <summary>
        /// Is called when the object is no longer needed.
        /// Destructor is a 'safety-net' if the user didn't use the object with Dispose
        /// </summary>
        ~CsSignalRVideoRxClient()
        {
            // Dispose(false) does nothing, because all teardown is behind disposing == true.
            Dispose(false);
        }

        #endregion

        #region Dispose method

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Trace.TraceInformation(@"CsSignalRVideoRxClient.Dispose(disposing:{0})", disposing ? "True" : "False");

                bool clean = true;
                // Cancel first, so the run leaves its WaitOne and reaches its own cleanup within
                // the bounded wait below.
                SignalCancel();
                Task task;
                lock (_lockTask)
                {
                    task = _task;
                }
                // This waits up to SHUTDOWN_WAIT_MS (5000 ms). A null task, meaning no run was
                // ever started, counts as finished.
                if (!WaitForTask(task, "RunAsync"))
                {
                    // The session could not be torn down in time (e.g. the
                    // signaling connection is hanging in a ~15 s transport
                    // shutdown). The background task may still use the native
                    // WebRTC peer connections, so they must NOT be freed here.
                    clean = false;
                }
                else
                {
                    // The run has ended; a run still going disposes them at its own end.
                    DisposeAllWebRtcClients();
                }

                // Wait for the detached per-client teardowns (OnStop path) before
                // the native library is terminated below.
                Task[] clientDisposals;
                // Snapshot and clear under the lock, then wait outside it. OnStop and
                // AbandonCurrentRun can still register disposals without blocking.
                lock (_pendingClientDisposals)
                {
                    clientDisposals = _pendingClientDisposals.ToArray();
                    _pendingClientDisposals.Clear();
                }
                foreach (Task cd in clientDisposals)
                {
                    if (!WaitForTask(cd, "OnStop client dispose"))
                    {
                        clean = false;
                    }
                }

                // Only handlers are detached here. RunAsync disposes its own client when it ends.
                if (this._signalRClient != null)
                {
                    DetachSignalRClient(this._signalRClient);
                    this._signalRClient = null;
                }
                this._timerTimeoutVideoRx.Dispose();
                RemoveAllRxVideoHandler();
                if (WebRtcLibInitialized)
                {
                    // Only terminate when everything was torn down cleanly and no
                    // native peer connection got leaked - the native teardown may
                    // have marked its state as uninitialized and all incoming
                    // frames after Terminate() would raise
                    // "delegate_ must be initialized first".
                    if (clean && !PeerConnection.HasLeakedConnection)
                    {
                        WebRtcLib.Terminate();
                    }
                    else
                    {
                        Trace.TraceWarning(@"CsSignalRVideoRxClient.Dispose: teardown still running, skipping WebRtcLib.Terminate()");
                    }
                    WebRtcLibInitialized = false;
                }
            }
        }

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Waits for a task bounded by SHUTDOWN_WAIT_MS. Returns false (instead of
        /// blocking forever) when the task does not finish in time - this prevents
        /// the whole plugin UI from hanging when a task is stuck in native DLL or
        /// network code.
        /// </summary>
        private static bool WaitForTask(Task task, string what, int waitMs = SHUTDOWN_WAIT_MS)
        {
            // A task that was never started counts as finished.
            if (task == null)
            {
                return true;
            }
            try
            {
                if (task.Wait(waitMs))
                {
                    return true;
                }
                Trace.TraceWarning(@"CsSignalRVideoRxClient: {0} did not finish within {1} ms", what, waitMs);
                return false;
            }
            catch (AggregateException)
            {
                // The task itself faulted - the operation finished, just not well.
                return true;
            }
        }
        /// <summary>
        /// Disposes all WebRTC client instances (used after the background task has
        /// finished or been abandoned).
        /// </summary>
        private void DisposeAllWebRtcClients()
        {
            DisposeWebRtcClients(_webRtcClient);
        }

        /// <summary>
        /// Disposes all instances of the given (already detached) client array.
        /// </summary>
        private void DisposeWebRtcClients(WebRtcClient[] clients)
        {
            if (clients != null)
            {
                for (int lineIndex = 0; lineIndex < clients.Length; lineIndex++)
                {
                    // Atomic swap: a concurrent OnStop must not dispose/detach the
                    // same client a second time.
                    WebRtcClient client = Interlocked.Exchange(ref clients[lineIndex], null);
                    if (client != null)
                    {
                        // Handlers are removed before Dispose so no callback reaches this instance
                        // during native teardown.
                        client.Description -= OnLocalWebRtcDescription;
                        client.IceCandidate -= OnLocalWebRtcIceCandidate;
                        client.VideoReceived -= OnVideReceivedFromWebRtc;
                        client.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Creates new Webrtc Client with required VideoConnectns
        /// </summary>
        /// <param name="clientCount"></param>
        /// <returns>True if new clients have been created</returns>
        public bool CreateWebRtcClients(int clientCount)
        {
            Trace.TraceInformation(@"CsSignalRVideoRxClient.CreateWebRtcClients(clientCount:{0})", clientCount.ToString());
            if (clientCount > 0)
            {
                // A failed Initialize leaves the flag false, so the next call tries again.
                if (!WebRtcLibInitialized)
                {
                    try
                    {
                        WebRtcLib.Initialize();
                        WebRtcLibInitialized = true;
                    }
                    catch (Exception)
                    {
                        WebRtcLibInitialized = false;
                    }
                }
                if (WebRtcLibInitialized)
                {
                    // Only the slots are allocated; EnsureClient creates each line's client.
                    _webRtcClient = new WebRtcClient[clientCount];
                }
                else
                {
                    _webRtcClient = null;
                }
            }
            else
            {
                _webRtcClient = null;
            }
            return _webRtcClient != null;
        }

        /// <summary>
        /// Returns the client for the line, creating it lazily if needed. Created on
        /// demand only (see OnStart): the array used to allocate maxWebRtcClients
        /// peer connections up front, which introduced thread/RAM overhead for studios
        /// that only use a minority of the lines.
        /// </summary>
        private WebRtcClient EnsureClient(short lineIndex)
        {
            // This rejects negative and out-of-range lines. It returns null while no array exists,
            // either because the library is not loaded or because a run's cleanup cleared it.
            if (_webRtcClient == null || lineIndex < 0 || lineIndex >= _maxWebRtcClients)
            {
                return null;
            }
            WebRtcClient client = _webRtcClient[lineIndex];
            if (client == null)
            {
                client = new WebRtcClient(lineIndex);
                client.Description += OnLocalWebRtcDescription;
                client.IceCandidate += OnLocalWebRtcIceCandidate;
                client.VideoReceived += OnVideReceivedFromWebRtc;
                // Settings received before this client existed are applied here, because
                // OnRemoteSetWebRtcSettings stores them first.
                if (_webRtcSettings != null)
                {
                    client.SetConfiguration(_webRtcSettings);
                }
                _webRtcClient[lineIndex] = client;
            }
            return client;
        }

        /// <summary>
        /// Sends video data to CS server.
        /// </summary>
        public void SendVideo(short lineIndex, IntPtr data, int dataSize, int width, int height, int stride, VideoFormatType format)
        {
            if (_webRtcClient == null)
            {
                return;
            }
            if (lineIndex < _maxWebRtcClients)
            {
                if (dataSize == 0)
                {
                    // dataSize == 0 is the "no signal" frame of the sender pipeline:
                    // a reserved line is freed - WITHOUT tearing the webrtc
                    // connection down.
                    SignalRClient signalR = _signalRClient;
                    // The field is read once into a local because a run cleanup or
                    // AbandonCurrentRun can clear it between check and use.
                    if (signalR != null && signalR.IsVideoTxStreamingReserved(lineIndex))
                    {
                        FreeVideoStream(lineIndex);
                    }
                    return;
                }
                if (_webRtcClient[lineIndex] != null)
                {
                    _webRtcClient[lineIndex].SendVideo(data, dataSize, width, height, stride, format);
                }
            }
        }

        /// <summary>
        /// Getting WebRTC statistics (Inbound/Outbound)
        /// </summary>
        /// <param name="lineIndex">Line Index  valid if lineIndex >= 0</param>
        /// <param name="jsonResult">Stats as Json</param>
        /// <returns></returns>
        public bool GetWebRtcStats(short lineIndex, out string jsonResult)
        {
            // This stays empty when false is returned without an exception. On a serialization
            // failure it holds the exception text instead.
            jsonResult = "";

            if (_webRtcClient != null)
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Converters = { new DoubleConverter() }
                };

                if (lineIndex < 0) // Select All
                {
                    List<InboundVideoStats> statsAll = new List<InboundVideoStats>(_maxWebRtcClients);
                    for (short i = 0; i < _maxWebRtcClients; i++)
                    {
                        if (_webRtcClient[i] == null)
                        {
                            statsAll.Add(new InboundVideoStats());
                            continue;
                        }
                        WebRtcStats stats = _webRtcClient[i].GetStats();
                        statsAll.Add(stats.InboundVideoStats);
                    }
                    try
                    {
                        jsonResult = System.Text.Json.JsonSerializer.Serialize(statsAll, options);
                        return true;
                    }
                    catch (Exception ex)
                    { jsonResult = ex.ToString(); }
                }
                //
                else if (lineIndex < _maxWebRtcClients) // Select lineIndex
                {
                    if (_webRtcClient[lineIndex] != null)
                    {
                        WebRtcStats stats = _webRtcClient[lineIndex].GetStats();
                        try
                        {
                            // A single line reports both directions, while the all-lines form
                            // reports inbound only.
                            var statsAll = new
                            {
                                outbound = stats.OutboundVideoStats,
                                inbound = stats.InboundVideoStats
                            };

                            jsonResult = JsonSerializer.Serialize(statsAll, options);
                            return true;
                        }
                        catch (Exception ex)
                        { jsonResult = ex.ToString(); }
                    }
                }
            }
            return false;
        }

        #region Cs SignalR Event handle

        /// <summary>
        /// WebRtc Client Event handle
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <param name="e"></param>
        private void OnLocalWebRtcDescription(short lineIndex, DescriptionEventArgs e)
        {
            // This is a local copy because the field can be swapped or cleared on another thread
            // between the check and SendDescription.
            SignalRClient signalR = this._signalRClient;
            if (signalR == null)
            {
                return;
            }
            RTCSessionDescriptionInit des = new RTCSessionDescriptionInit();
            des.Type = e.Type;
            des.Sdp = e.Sdp;
            signalR.SendDescription(lineIndex, des);
        }
        private void OnLocalWebRtcIceCandidate(short lineIndex, IceCandidateEventArgs e)
        {
            SignalRClient signalR = this._signalRClient;
            if (signalR == null)
            {
                return;
            }
            RTCIceCandidateInit ice = new RTCIceCandidateInit();
            ice.SdpMid = e.SdpMid;
            ice.SdpMLineIndex = e.SdpMLineIndex;
            ice.Candidate = e.Sdp; // using plugin
            ice.UsernameFragment = ""; // using plugin
            signalR.SendIceCandidate(lineIndex, ice);
        }


        /// <summary>
        /// SignalR Client Event handle
        /// </summary>
        /// <param name="lineIndex"></param>
        private void OnStart(short lineIndex)
        {
            if (_webRtcClient == null)
            {
                return;
            }
            Trace.TraceInformation(@"CsSignalRVideoRxClient.OnStart(lineIndex:{0})", lineIndex.ToString());
            // Created lazily now: allocating maxWebRtcClients (16) peer-connection
            // wrappers up front introduced thread/RAM overhead for studios that only
            // use a few lines. EnsureClient itself validates lineIndex
            // (>= maxWebRtcClients or negative is ignored, as before).
            WebRtcClient client = EnsureClient(lineIndex);
            // This is null for an out-of-range line or a missing array, in which case the start
            // request is dropped.
            client?.StartConnection();
        }

        private void OnStop(short lineIndex)
        {
            // The client must be TEARN DOWN, not just detached from the array:
            // leaving a non-null but unreachable client behind let the next
            // OnStart reuse a peer connection that had just been stopped (ICE
            // did not re-establish -> this is the "Distribute stops until TP is
            // restarted" bug; the web view had the same class of bug on Stop/
            // restart). Dispose runs on a background task on the detached
            // instance, so a new client from an OnStart that arrived in
            // between is never disposed by accident.
            if (_webRtcClient == null)
            {
                return;
            }
            Trace.TraceInformation(@"CsSignalRVideoRxClient.OnStop(lineIndex:{0})", lineIndex.ToString());
            if (lineIndex >= 0 && lineIndex < _maxWebRtcClients)
            {
                // Atomic swap: the slot is cleared before disposal starts, and a concurrent run
                // cleanup cannot take the same client. A following OnStart for the same line
                // builds a new client instead of reusing the stopped one.
                WebRtcClient client = Interlocked.Exchange(ref _webRtcClient[lineIndex], null);
                if (client != null)
                {
                    client.Description -= OnLocalWebRtcDescription;
                    client.IceCandidate -= OnLocalWebRtcIceCandidate;
                    client.VideoReceived -= OnVideReceivedFromWebRtc;
                    // The signaling path (OnStop is a SignalR callback) 
                    // must not block on the native peer connection time_out.
                    // These dispose-tasks are awaited in Dispose.
                    Task clientDispose = Task.Run(() => { client.Dispose(); });
                    lock (_pendingClientDisposals)
                    {
                        // Completed disposals are pruned on every add, so the list only holds
                        // teardowns that are still running.
                        _pendingClientDisposals.RemoveAll(t => t.IsCompleted);
                        _pendingClientDisposals.Add(clientDispose);
                    }
                }
            }
        }

        private void OnRemoteDescription(short lineIndex, RTCSessionDescriptionInit description)
        {
            if (_webRtcClient == null)
            {
                return;
            }
            if (lineIndex < _maxWebRtcClients)
            {
                if (_webRtcClient[lineIndex] != null)
                {
                    _webRtcClient[lineIndex].SetDescription(description);
                }
                // No client => the (stale) description is ignored.
            }
        }
        private void OnRemoteIceCandidate(short lineIndex, RTCIceCandidateInit iceCandidate)
        {
            if (_webRtcClient == null)
            {
                return;
            }
            if (lineIndex < _maxWebRtcClients)
            {
                if (_webRtcClient[lineIndex] != null)
                {
                    _webRtcClient[lineIndex].SetIceCandidate(iceCandidate);
                }
            }
        }
        private void OnRemoteTxStreamingPossible(short lineIndex, bool allow)
        {
            // Type 130 with code 1 means allowed and 0 means locked; nMsg carries the line index.
            SendMsg(130, lineIndex, (uint)(allow ? 1 : 0), allow ? "TX Video possible" : "TX Video locked");
        }
        private void OnRemoteTxStreamReserved(short lineIndex, bool reserved)
        {
            // Type 131 with code 1 means reserved and 0 means free; nMsg carries the line index.
            SendMsg(131, lineIndex, (uint)(reserved ? 1 : 0), reserved ? "TX Video reserved" : "TX Video free");
        }
        private void OnRemoteSetWebRtcSettings(HybridClientWebRtcSettings webRtcSettings)
        {
            // This is stored before the null check, so clients created later also get these
            // settings.
            _webRtcSettings = webRtcSettings;
            if (_webRtcClient == null)
            {
                return;
            }
            for (short lineIndex = 0; lineIndex < _maxWebRtcClients; lineIndex++)
            {
                if (_webRtcClient[lineIndex] != null)
                {
                    _webRtcClient[lineIndex].SetConfiguration(webRtcSettings);
                }
            }
        }

        /// <summary>
        /// WebRtc Receive Video Callback
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <param name="videoData"></param>
        private void OnVideReceivedFromWebRtc(short lineIndex, VideoEventArgs e)
        {
            if (_RxVideoHandler != null)
            {
                SignalRClient signalR = _signalRClient;
                // IsNdiOutput reflects the signaling state of the line at the moment the frame
                // arrives.
                bool onAir = signalR != null && signalR.IsNdiStreaming(lineIndex);
                _RxVideoHandler(this, new RxVideoEventArgs(
                    lineIndex, onAir, (WebRtcNativeSharp.Models.VideoFormatType)e.Frame.Format,
                    e.Frame.Width, e.Frame.Height,
                    e.Frame.Width, e.Frame.Width / 2, e.Frame.Width / 2,  // stride_y.stride_u.stride_v
                    e.Frame.Data, e.Frame.Size, // IntPtr to video data
                    e.Frame.Timestamp)
                );
                // This is refreshed only while a handler is attached. Without one, the receive
                // timeout expires and the timer stops the run.
                _lastVideoRxTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Sends Messages to the outer world.
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="nMsg"></param>
        /// <param name="uCode"></param>
        /// <param name="strMessage"></param>
        public virtual void SendMsg(int nMsgType, int nMsg, uint uCode, string strMessage)
        {
            if (_SendMsgHandler != null)
            {
                _SendMsgHandler(nMsgType, nMsg, uCode, strMessage);
            }
        }

        #endregion

        /// <summary>
        /// Determines if API Url is Modified
        /// </summary>
        /// <param name="url"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public bool IsModifiedApiAccess(string url, string deviceName)
        {
            bool isModified = false;
            lock (_lock)
            {
                // This is an ordinal, case-sensitive comparison. Before the first run both stored
                // values are null, so any non-null input counts as modified.
                if (deviceName != _deviceName)
                {
                    isModified = true;
                }
                if (url != _url)
                {
                    isModified = true;
                }
            }
            return isModified;
        }

        /// <summary>
        /// Set Client Name
        /// </summary>
        /// <param name="newClientName"></param>
        /// <param name="forceSet"></param>
        /// <returns></returns>
        public async Task SetClientName(string newClientName, bool forceSet = false)
        {
            // Without a connection, the call returns before the name is stored.
            SignalRClient signalR = _signalRClient;
            if (signalR == null)
            {
                return;
            }
            string clientName = ClientName;
            if (forceSet || clientName != newClientName)
            {
                this.ClientName = newClientName;
                if (Running)
                {
                    await signalR.SetClientName(newClientName);
                }
                else
                {
                    await signalR.SetClientName(newClientName);
                }
            }
        }

        /// <summary>
        /// SetLineFlags
        /// </summary>
        /// <param name="newLineMask"></param>
        /// <returns></returns>
        public async Task SetLineFlags(uint newLineFlags, bool forceSet = false)
        {
            SignalRClient signalR = _signalRClient;
            if (signalR == null)
            {
                return;
            }
            uint lineFlags = LineFlags;
            if (forceSet || lineFlags != newLineFlags)
            {
                // This is stored before the server call, so the Lines used below already reflect
                // the new flags. Without a connection nothing is stored.
                LineFlags = newLineFlags;
                if (Running)
                {
                    // Running change
                    if (Lines.Count > 0)
                    {
                        await signalR.UpdateLines(Lines.ToArray(), this._deviceName, this.Studio);
                    }
                    else
                    {
                        // Clearing every line of a running session closes the connection. The
                        // Closed handler then finds no cancel request and ends the run.
                        await signalR.Disconnect(DISCONNECT_TIMEOUT_MS); // returns after DISCONNECT_TIMEOUT_MS ms at the latest
                    }
                }
                else
                {
                    // Line sucess
                    if (Lines.Count > 0)
                    {
                        // When not running, lines are only pushed if at least one is set; zero
                        // flags send nothing.
                        await signalR.UpdateLines(Lines.ToArray(), this._deviceName, this.Studio);
                    }
                }
            }
        }

        /// <summary>
        /// ReserveVideoStream
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <returns></returns>
        public void ReserveVideoStream(short lineIndex)
        {
            SignalRClient signalR = _signalRClient;
            if (signalR == null)
            {
                return;
            }
            signalR.ReserveVideoStream(lineIndex);
        }
        /// <summary>
        /// FreeVideoStream
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <returns></returns>
        public void FreeVideoStream(short lineIndex)
        {
            SignalRClient signalR = _signalRClient;
            if (signalR == null)
            {
                return;
            }
            signalR.FreeVideoStream(lineIndex);
        }

        /// <summary>
        /// Sets Parameters.
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="Parameters"></param>
        public void SetParameter(int nType, ref List<string> Parameters, string clientName, int studioIndex, bool isConfigDialogIndex, out bool isModifiedApiAccess)
        {
            // Parameters layout: [0] API address, [1] device name, [2] accept insecure
            // certificates, [3] enable video, [4] line mask. Missing or unparsable flags stay
            // false or 0.
            int cntParam = Parameters.Count;
            bool bAcceptInsecureCertificates = false, bEnableVideo = false, bDisplayTallyLamp = false, bChangedLine = false, bChangedStudioIndex = false;
            uint lineMask = 0;
            isModifiedApiAccess = false;

            if (cntParam > 2)
            {
                if (int.TryParse(Parameters[2], out int i))
                {
                    bAcceptInsecureCertificates = (i != 0) ? true : false;
                }
            }

            if (cntParam > 3)
            {
                if (int.TryParse(Parameters[3], out int i))
                {
                    bEnableVideo = (i != 0) ? true : false;
                }
            }

            if (cntParam > 4)
            {
                if (int.TryParse(Parameters[4], out int i) == true)
                {
                    // The mask is parsed as a signed int and reinterpreted, so "-1" gives
                    // 0xFFFFFFFF, which is all 32 lines. Values above int.MaxValue fail to parse
                    // and leave the mask 0.
                    lineMask = (uint)i;
                }
            }

            if (StudioIndex != studioIndex)
            {
                bChangedStudioIndex = true;
            }

            if (ClientName != clientName)
            {
                bDisplayTallyLamp = true;
            }
            // This is stored before SetClientName compares it, which is why the later call passes
            // forceSet.
            ClientName = clientName;

            // update info
            if (nType == 4)
            {
                this._sMcsApiAddress = (cntParam > 0) ? Parameters[0] : "";
                this._sMcsDeviceName = (cntParam > 1) ? Parameters[1] : "";
                this._acceptInsecureCertificates = bAcceptInsecureCertificates;
                // The config dialog instance never enables video.
                this._enableVideo = isConfigDialogIndex ? false : bEnableVideo;

                if (this._csLineMask != lineMask) bChangedLine = true;
                this._csLineMask = lineMask;

                this._studioIndex = studioIndex;
            }

            // This is only compared while video is enabled, so with video off a different address
            // never counts as modified.
            isModifiedApiAccess = (this._enableVideo) ? IsModifiedApiAccess(this._sMcsApiAddress, this._sMcsDeviceName) : false;
            // An address change is left to StartRxVideoClient. Here only lines, studio and name go
            // to the live session, and the returned tasks are not awaited.
            if (Running && !isModifiedApiAccess && (bChangedLine || bChangedStudioIndex))
            {
                // Streaming is RUNNING on the sender
                // The code below can only runs EnableVideo because video control ManagedStreamingAPI is starting 
                // so the code on the only runs if EnabloVideo is true.
                SetLineFlags(_csLineMask, true);
            }

            if (Running && !isModifiedApiAccess && bDisplayTallyLamp)
            {
                SetClientName(clientName, true);
            }
        }

        /// <summary>
        /// Timeout RX video
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimeoutVideoRx(Object source, ElapsedEventArgs e)
        {
            // This runs on a timer pool thread. Stop(false) only signals the cancel and does not
            // wait.
            if (IsLastVideoRxTimeout())
            {
                Stop(false);
            }
        }

        /// <summary>
        /// Start CS Task.
        /// </summary>
        public void StartRxVideoClient()
        {
            if (_sMcsApiAddress.Length > 0 && _sMcsDeviceName.Length > 0)
            {
                // Process when IP address or port address has been changed.
                if (Running == false || IsModifiedApiAccess(_sMcsApiAddress, _sMcsDeviceName) == true)
                {
                    SendMsg(128, 0, 1, "Starting RxVideoClient task");
                    // This is not awaited; SafeRunAsync returns once RunAsync reaches its first
                    // await.
                    SafeRunAsync(_sMcsApiAddress, _sMcsDeviceName, _clientName, _studioIndex, _csLineMask);
                }
                // Only send lines and name
                SetClientName(_clientName, true);
                // Both forced calls are not awaited. They go to whatever client is in
                // _signalRClient, which right after a start is the new, still-connecting one.
                SetLineFlags(_csLineMask, true);
            }
            else
            {
                SendMsg(128, 0, 1, "Stopping RxVideoClient task");
                Stop(false);
            }
        }
        /// <summary>
        /// RxLatencyCs Stop.
        /// </summary>
        /// <param name="bWait">Indicate to wait for the thread to terminate or not. When bWait is true, dispose need to be used.</param>
        public void Stop(bool bWait)
        {
            // This does nothing while idle, so no cancel is left pending.
            if (Running || Starting)
            {
                // The block of task completion is related to programs that use this class.
                // ( Sender.cs and Receiver.cs  on the TP sample codes)
                SendMsg(32, 0, 7, "Stop the (old) Task");

                // If you want to wait the complition of a thread, use bWait = true
                if (bWait)
                {
                    // Bounded wait: a task stuck in a (possibly fast) retry loop of
                    // a dying signaling connection must not keep the caller blocked.
                    // The abandoned task still detaches its SignalRClient
                    // event handlers when it eventually ends (see RunAsync), so the
                    // next RunAsync rebuilds the connection instead of re-using a
                    // dead one.
                    if (CancelRunAndWait("RunAsync (Stop)"))
                    {
                        SendMsg(32, 0, 8, "Killed by Stop");
                    }
                    else
                    {
                        SendMsg(32, 0, 8, "Old task still hanging after " + CsSignalRVideoRxClient.STOP_WAIT_MS + " ms - abandoned");
                    }
                }
                else
                {
                    // This is non-blocking; the run ends later on its own thread.
                    SignalCancel();
                }
            }
        }

        /// <summary>
        /// ReStart of System when VIEWER is selected or viewer does not have any preview
        /// Check only if Viewer is selected or failed to Updated RX
        /// If cancel  is requested, try to kill the task in 5 sec.
        /// </summary>
        /// <returns></returns>
        public bool ReStartRxVideoClient(bool isForceRestart)
        {
            if (isForceRestart == true)
            {
                // ReStart because the whole same class should be reconstructed
                if (Running || Starting)
                {
                    Stop(true);
                }
                // The receive time is reset so the new session is not immediately judged timed out
                // by ShouldBeRunning or the timer.
                _lastVideoRxTime = DateTime.UtcNow;

                StartRxVideoClient();
            }
            else
            {
                // Update last execution time for retry execution interval
                _lastVideoRxTime = DateTime.UtcNow;

                // The receive time was refreshed even if a run is active, which postpones the
                // timer-driven stop by a full timeout period.
                if ((Running == false) && (Starting == false))
                {
                    StartRxVideoClient();
                }
            }
            // This is usually still false right after a start, because Running turns true only
            // after Connect, SetClientName and UpdateLines have finished.
            return Running;
        }

        /// <summary>
        /// Continues to try to start this CS thread until we get a positive result
        /// :-)
        ///     tries to connect Cs Server until positive.
        /// </summary>
        /// <returns></returns>
        public bool SafeRunAsync(string url, string deviceName, string clientName, int studioIndex, uint lineFlags = 0)
        {
            bool running = this.Running;
            bool starting = this.Starting;

            // 実行中/起動中
            if ((running) || (starting))
            {
                // 異なるAPI対象か
                if (IsModifiedApiAccess(url, deviceName))
                {
                    // Kill the task, then start with new settings
                    SendMsg(32, 0, 9, "Kill the old Task");

                    // This waits at most 1000 ms. A hanging old run is abandoned and the new run
                    // is started while it is still ending.
                    if (CancelRunAndWait("RunAsync (Cancel)"))
                    {
                        SendMsg(32, 0, 10, "Killed by Cancel");
                    }
                    else
                    {
                        SendMsg(32, 0, 10, "Old task still hanging after " + CsSignalRVideoRxClient.STOP_WAIT_MS + " ms - abandoned");
                    }
                    // Continuing to start the new task-ing
                }
                else
                {
                    if (running)
                    {
                        // 実行中
                        // Same API subject -> Do Nothing
                        SendMsg(32, 0, 3, "CS Api not modified -> do nothing :-)");
                    }
                    else
                    {
                        // 起動中
                        // Starting .. Next time will be started so nothing to do
                        SendMsg(32, 0, 1, "RxVideoClient task already starting - not started again");
                    }
                    return false;
                }
            }

            // Atomic guard (double-checked under _lock): the previous read-only
            // check left a race where two simultaneous SafeRunAsync calls both
            // sailed past the Running/Starting test and spawned two RunAsync
            // tasks fighting over _signalRClient/_task.
            if (!SetStartingOrLeave())
            {
                // A concurrent caller won the start between the check above and here.
                SendMsg(128, 1, 1, "RxVideoClient task already starting/running - not started again");
                return false;
            }

            lock (_lockTask)
            {
                // RunAsync runs synchronously up to its first await. When this returns, the new
                // run already has its generation, its cancel event and its published
                // _signalRClient.
                this._task = RunAsync(url, deviceName, clientName, studioIndex, lineFlags);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Awaits a step of the signaling start-up with an upper bound. Throws a
        /// TimeoutException (instead of blocking) when the step did not finish within
        /// timeoutMs - a dying cloud server may leave SignalR connect/invocations
        /// blocked for ~15 s.
        /// The abandoned step must not leak the task exception.
        /// </summary>
        private static async Task WithTimeout(Task task, int timeoutMs, string what)
        {
            // The delay task is not cancelled when the step wins; it just completes later.
            Task winner = await Task.WhenAny(task, Task.Delay(timeoutMs)).ConfigureAwait(false);
            if (winner != task)
            {
                // Observe a possible late fault so it is not reported as
                // "unobserved" and no UnhandledException rethrow happens.
                task.ContinueWith(t => { var _ = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
                // Only the waiting is abandoned; the step itself keeps running. For example, a
                // Connect hanging past 20,000 ms surfaces as a TimeoutException in RunAsync's
                // general catch.
                throw new TimeoutException(what + " did not finish within " + timeoutMs + " ms");
            }
            await task; // Rethrows an early failure of the step.
        }

        /// <summary>
        /// Processing body of this CS method.
        /// </summary>
        protected async Task RunAsync(string url, string deviceName, string clientName, int studioIndex, uint lineFlags = 0)
        {
            // Every run gets an id. State properties (_running, _signalRClient, ...)
            // only reflect the CURRENT run, so an abandoned old run (timed-out Stop or
            // replaced by a source switch) can neither clobber the state of the new
            // run nor detach/dispose the event handlers of the new instance.
            int run;
            lock (_lock)
            {
                // Run ids start at 1. AbandonCurrentRun increments the counter as well, so once a
                // newer run or an abandon has happened, every IsCurrentRun check of this run
                // fails.
                run = ++_runGeneration;
            }
            SignalRClient signalRClient = null;
            // Fresh cancellation event per run: with the old shared event a STALE
            // cancel from run #1 (e.g. an Update/Stop click) was observed by run #3
            // and tore the new run down.
            ManualResetEvent canceling = new ManualResetEvent(false);
            lock (_lockTask)
            {
                // This is replaced under _lockTask, so SignalCancel only reaches the event
                // installed at call time. A cancel made before this point stays on the previous
                // run's event.
                this.Canceling = canceling;
            }

            // Overall operation according to Task generation
            string strMessage = "starting"
                + " (" + url + "," + deviceName + "," + clientName + "," + studioIndex + "," + lineFlags + ")";
            SendMsg(32, 0, 1, strMessage);
            try
            {
                this.StudioIndex = studioIndex;
                this.LineFlags = lineFlags;
                // doamin:  http://127.0.0.1:8080/signaling
                signalRClient = new SignalRClient(url, _maxWebRtcClients, _acceptInsecureCertificates);
                // Published before Connect() so a cancellation during connect can
                // detach the handlers right away.
                this._signalRClient = signalRClient;

                // Signal R ClientCallback Connection
                signalRClient.Connection.Closed += (error) =>
                {
                    // A newer run owns the state now - nothing to do here.
                    if (!IsCurrentRun(run)) { return Task.CompletedTask; }

                    string msg = (error == null) ? "Connection closed" : "Connection closed (" + error.Message + ")";
                    // If the event is set, this side asked to stop. If it is not set, the server
                    // or transport ended the connection, and the run is ended from here.
                    if (canceling.WaitOne(0))
                    {
                        // when self stop (signalRClient.Disconnect -> signalR.StopAsync, etc...)
                        SendMsg(128, 1, 2, msg);
                    }
                    else
                    {
                        // when server disconnect
                        SendRunMsg(run, 2, msg);       // ERROR LOG

                        // reosolve infinity wait state
                        SetRunState(run, false, false);

                        // stop timer
                        if (IsCurrentRun(run))
                        {
                            _timerTimeoutVideoRx.Stop();
                        }

                        // request cancel for stop background task
                        canceling.Set();
                    }
                    return Task.CompletedTask;
                };
                signalRClient.Connection.Reconnected += async (error) =>
                {
                    // A newer run owns the state now - no stale "running" reports.
                    if (!IsCurrentRun(run)) { return; }

                    // A reconnect stays within the same run. Name and lines are sent again before
                    // the run is reported running.
                    await signalRClient.SetClientName(this.ClientName);
                    await signalRClient.UpdateLines(Lines.ToArray(), this.DeviceName, this.Studio);
                    SetRunState(run, true, false);
                    // start timer
                    if (IsCurrentRun(run))
                    {
                        _timerTimeoutVideoRx.Start();
                    }
                    SendRunMsg(run, 3, "Connection (re)connected");   // restart streaming
                };
                // These are wired before Connect, so events raised as soon as the connection is up
                // reach this instance.
                signalRClient.Start += OnStart;
                signalRClient.Stop += OnStop;
                signalRClient.Description += OnRemoteDescription;
                signalRClient.IceCandidate += OnRemoteIceCandidate;
                signalRClient.VideoTxStreamingPossible += OnRemoteTxStreamingPossible;
                signalRClient.VideoTxStreamReserved += OnRemoteTxStreamReserved;
                signalRClient.SetWebRtcSettings += OnRemoteSetWebRtcSettings;

                Url = url;
                DeviceName = deviceName;
                ClientName = clientName;
                StudioIndex = studioIndex;
                // Getting Started
                if ((WebRtcLibInitialized == false) || (_webRtcClient == null))
                {
                    // Not loaded yet, once loaded it will be the same from then on.
                    CreateWebRtcClients(_maxWebRtcClients);
                }
                if (WebRtcLibInitialized == true)
                {
                    // Started only if Webrtc dll could be loaded - connect, line
                    // setup and the run-state transition are bounded: a dying cloud
                    // server may leave SignalR operations blocked for ~15 s and this
                    // step used to hang the whole plugin boot.
                    await WithTimeout(signalRClient.Connect(), START_TIMEOUT_MS, "Connect");
                    await WithTimeout(signalRClient.SetClientName(clientName), START_TIMEOUT_MS, "SetClientName");
                    await WithTimeout(signalRClient.UpdateLines(Lines.ToArray(), deviceName, this.Studio), START_TIMEOUT_MS, "UpdateLines");

                    SetRunState(run, true, false);
                    if (IsCurrentRun(run))
                    {
                        _timerTimeoutVideoRx.Start();
                    }
                    // After this message, WaitOne blocks the thread running this continuation
                    // until the event is set by Stop, Dispose, the timeout timer or the Closed
                    // handler. The run holds that thread for its whole lifetime.
                    SendRunMsg(run, 3, "Running");

                    // Blocking state until the Stop request is completed. (Eelease from run state)
                    // below is tidy up process
                    canceling.WaitOne();

                    // Starting Disconnect
                    SendRunMsg(run, 4, "Stopping");
                    // Bounded: the signaling transport-shutdown wait can hang up to
                    // ~15 s while the plugin may already have started other sessions.
                    if (!await signalRClient.Disconnect(DISCONNECT_TIMEOUT_MS))
                    {
                        SendRunMsg(run, 6, "Disconnect did not finish within " + DISCONNECT_TIMEOUT_MS + " ms - connection abandoned");
                    }

                    // End
                    SendRunMsg(run, 0, "Not running");
                    // null leaves _starting to the common exit below, which clears it on every
                    // path.
                    SetRunState(run, false, null);
                }
                else
                {
                    // State where webrtc dll could not be loaded
                    SendRunMsg(run, 11, "WebRTC dll not loaded");
                    SetRunState(run, false, null);
                }
            }
            catch (HttpRequestException e1)
            {
                // State where connection could not be accepted by Websocket Server (counter)
                if (e1.InnerException != null)
                {
                    string concatMsg = e1.Message + " " + e1.InnerException.Message;
                    // HResult is cast to uint, so negative values wrap; for example, -1 becomes
                    // 4294967295.
                    SendRunMsg(run, (uint)e1.HResult, concatMsg);
                }
                else
                {
                    SendRunMsg(run, (uint)e1.HResult, e1.Message);
                }
                SetRunState(run, false, false);
            }
            catch (Exception e2)
            {
                // State where connection could not be accepted by Websocket Server
                SendRunMsg(run, 5, "Failed to connect to Website");
                // This also receives the TimeoutException from WithTimeout, so a hanging start
                // step ends the run with code 5.
                SendRunMsg(run, 5, e2.Message);
                SetRunState(run, false, false);
            }

            // The starting flag is released on every exit path, so the next
            // SafeRunAsync is never blocked by a stale "already starting" state.
            SetRunState(run, null, false);
            // This is captured once. If the run gets abandoned afterwards, AbandonCurrentRun has
            // already swapped the client array out, so the disposal below finds nothing to free.
            bool isCurrent = IsCurrentRun(run);
            if (isCurrent)
            {
                _timerTimeoutVideoRx.Stop();
            }

            // dispose  SignalR
            Trace.TraceInformation(@"CsSignalRVideoRxClient.RunAsync: Disposing SignalRClient");
            if (signalRClient != null)
            {
                // Line callbacks are detached before Dispose so none reach this instance during
                // teardown. The Closed and Reconnected lambdas stay attached but return early once
                // the run is no longer current.
                DetachSignalRClient(signalRClient);
                try
                {
                    signalRClient.Dispose();
                }
                catch (Exception e1)
                {
                    SendRunMsg(run, 6, "Failed to dispose the connection");
                    SendRunMsg(run, 6, e1.Message);
                }
            }
            // Unpublish our own client (CAS: only OUR client is cleared, never a new run's).
            Interlocked.CompareExchange(ref _signalRClient, null, signalRClient);

            // A newer Start may already own _webRtcClient (it creates fresh clients);
            // only the current run may tear the client array down.
            if (isCurrent)
            {
                Trace.TraceInformation(@"CsSignalRVideoRxClient.RunAsync: Disposing WebRTCClients");
                DisposeAllWebRtcClients();
                // Until the next RunAsync recreates the array, OnStart and the other line calls
                // are no-ops.
                _webRtcClient = null;
            }
            else
            {
                SendRunMsg(run, 0, "Abandoned task finished");
            }

            // End
            Trace.TraceInformation(@"CsSignalRVideoRxClient.RunAsync: Done");
        }

        #region Thread-safe run-state access

        /// <summary>
        /// True when the given run is the run we are currently representing (see
        /// _runGeneration). Thread-safe.
        /// </summary>
        private bool IsCurrentRun(int run)
        {
            lock (_lock)
            {
                return (_runGeneration == run);
            }
        }

        /// <summary>
        /// Sets _running / _starting atomically, but only while the run is still the
        /// current one - a stale (timed-out) run must never overwrite the state of a
        /// newer run. Pass null to leave a flag untouched.
        /// </summary>
        private void SetRunState(int run, bool? running, bool? starting)
        {
            lock (_lock)
            {
                if (_runGeneration != run)
                {
                    return;
                }
                if (running.HasValue)
                {
                    _running = running.Value;
                }
                if (starting.HasValue)
                {
                    _starting = starting.Value;
                }
            }
        }

        /// <summary>
        /// SendMsg that is only forwarded as a normal message while the run is
        /// current - otherwise it is tagged as coming from an abandoned task.
        /// </summary>
        private void SendRunMsg(int run, uint uCode, string strMessage)
        {
            if (IsCurrentRun(run))
            {
                SendMsg(32, 0, uCode, strMessage);
            }
            else
            {
                // Abandoned runs report as type 128 with nMsg 1 and a prefix. Listeners filtering
                // type 32 never see them.
                SendMsg(32 + 96, 1, uCode, "(abandoned task) " + strMessage);
            }
        }

        /// <summary>
        /// Detaches this instance's control handlers from a signalRClient. Only
        /// called for the CURRENT run's client (or from Dispose), so the handlers
        /// of a new instance are never removed by accident.
        /// </summary>
        private void DetachSignalRClient(SignalRClient signalRClient)
        {
            // The Closed and Reconnected lambdas are not removed here. They stay inert because
            // both check IsCurrentRun first.
            signalRClient.Start -= OnStart;
            signalRClient.Stop -= OnStop;
            signalRClient.Description -= OnRemoteDescription;
            signalRClient.IceCandidate -= OnRemoteIceCandidate;
            signalRClient.VideoTxStreamingPossible -= OnRemoteTxStreamingPossible;
            signalRClient.VideoTxStreamReserved -= OnRemoteTxStreamReserved;
            signalRClient.SetWebRtcSettings -= OnRemoteSetWebRtcSettings;
        }

        /// <summary>
        /// Abandons the (timed-out) current run so a new run can start: the run
        /// generation is advanced (threads of the old run turn silent), the control
        /// flags are reset, the timer is stopped and the SignalRClient is detached -
        /// WITHOUT waiting for the old run's cleanup (which would be the
        /// blocking wait we are escaping).
        /// NOTE: the abandoned run cannot be killed thread-wise.
        /// </summary>
        private void AbandonCurrentRun()
        {
            lock (_lock)
            {
                // After this increment IsCurrentRun is false for the old run. It skips the state,
                // timer and array cleanup and only detaches and disposes its own SignalRClient.
                _runGeneration++;
                _running = false;
                _starting = false;
            }
            _timerTimeoutVideoRx.Stop();
            SignalRClient signalRClient = Interlocked.Exchange(ref _signalRClient, null);
            if (signalRClient != null)
            {
                DetachSignalRClient(signalRClient);
                // NOT disposed here: the abandoned run may be hanging inside one of
                // this signaling connection's operations (Connect/Send/Disconnect).
                // Dispose is synchronous and would block the calling (video sender)
                // thread again - the abandoned run's own cleanup disposes it once
                // it ends.
            }
            // Native client teardown also proved to hang - after an abandoned run
            // the webrtc clients are likely blocked too. The array is swapped out
            // atomically and disposed ON A BACKGROUND THREAD (never under the
            // _lock - native close can hang and would stall every IsCurrentRun
            // caller), and the task is parked so Dispose() waits for it too.
            WebRtcClient[] abandonedClients = Interlocked.Exchange(ref _webRtcClient, null);
            if (abandonedClients != null)
            {
                Task abandoned = Task.Run(() => { DisposeWebRtcClients(abandonedClients); });
                // This is parked with the OnStop disposals, so Dispose waits for it before
                // deciding on WebRtcLib.Terminate.
                lock (_pendingClientDisposals)
                {
                    _pendingClientDisposals.RemoveAll(t => t.IsCompleted);
                    _pendingClientDisposals.Add(abandoned);
                }
            }
        }

        /// <summary>
        /// Cancels the current run and waits a bounded amount for it to finish on its
        /// own. Returns false when the run does not finish in time (hung signaling
        /// connection) so the caller can abandon it instead of blocking forever.
        /// </summary>
        private bool CancelRunAndWait(string what)
        {
            SignalCancel();
            Task task;
            lock (_lockTask)
            {
                task = _task;
            }
            // Bounded by STOP_WAIT_MS (1000 ms). A run that finishes after this has already been
            // abandoned, and its late cleanup only touches its own objects.
            if (WaitForTask(task, what, CsSignalRVideoRxClient.STOP_WAIT_MS))
            {
                return true;
            }
            AbandonCurrentRun();
            return false;
        }

        #endregion
    }
}
