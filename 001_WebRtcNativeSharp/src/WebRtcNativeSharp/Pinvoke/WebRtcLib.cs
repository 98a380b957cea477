/*
 * Declares the P/Invoke bridge to a native WebRTC library loaded from a Video subfolder, and the
 * stdcall delegate types native code uses to call back into managed code. A static constructor
 * first tries to preload ffmpeg.dll from that folder before any wrapper reaches native code.
 * Public static wrappers forward each call one to one to NativeMethods. Initialize and Terminate
 * act on the whole library; the other wrappers take a connection id string that selects which
 * native connection the call acts on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CsVideoRx")]

namespace WebRtcNativeSharp.Pinvoke
{
    /// <summary>
    /// Every wrapper catches and traces exceptions, including a missing DLL or entry point.
    /// Initialize also rethrows them, so its caller learns that the library did not load.
    /// </summary>
    internal static class WebRtcLib
    {
        /// <summary>
        /// Marshalled as stdcall function pointers; native code must call them with that
        /// convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ConnectionStateCallback(int connectionState);

        /// <summary>
        /// Both strings arrive as managed strings made by the default string marshalling before the
        /// delegate body runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DescriptionCallback(string type, string sdp);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void IceCandidateCallback(string sdpMid, int sdpMLineIndex, string sdp);

        /// <summary>
        /// Receives a native pointer and a byte length; OnAudio copies the samples out before
        /// returning.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AudioCallback(IntPtr dataPtr, int length);

        /// <summary>
        /// The frame arrives by reference and is marshalled into a managed VideoFrame for the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void VideoCallback(ref Models.VideoFrame videoFrame);

        /// <summary>
        /// Raw entry points; the wrappers below add tracing and exception handling around each one.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Each import is bound on first call, so a missing DLL or entry point shows up as an
            /// exception only when that method is first used.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "Initialize")]
            internal static extern void Initialize();

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "Dispose")]
            internal static extern void Dispose();

            /// <summary>
            /// The delegates become function pointers; the marshaller does not keep them alive
            /// after this call returns, so the caller has to.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "CreateConnection")]
            internal static extern void CreateConnection(string id, ConnectionStateCallback connectionStateCallback, DescriptionCallback descriptionCallback, IceCandidateCallback iceCandidateCallback, AudioCallback audioCallback, VideoCallback videoCallback);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "DisposeConnection")]
            internal static extern void DisposeConnection(string id);

            /// <summary>
            /// Passed by ref, so native code receives a pointer to the caller's value.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SetConfiguration")]
            internal static extern void SetConfiguration(string id, ref Models.PeerConnectionConfig config);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "CreateOffer")]
            internal static extern void CreateOffer(string id, bool addAudio, bool addVideo);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SetDescription")]
            internal static extern void SetDescription(string id, string type, string sdp);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SetIceCandidate")]
            internal static extern void SetIceCandidate(string id, string sdpMid, int sdpMLineIndex, string candidate);

            /// <summary>
            /// The format comes from the four integers, not from the buffer itself.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SendAudio")]
            internal static extern void SendAudio(string id, IntPtr audioData, int bitsPerSample, int sampleRate, int numberOfChannels, int numberOfFrames);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SendVideo")]
            internal static extern void SendVideo(string id, IntPtr data, int dataSize, int width, int height, int stride, Models.VideoFormatType format, long timestampUs);

            /// <summary>
            /// Results come back through the four ref arguments, which native code writes.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "GetStats")]
            internal static extern void GetStats(string id, ref Models.InboundAudioStats inboundAudio, ref Models.InboundVideoStats inboundVideo, ref Models.OutboundAudioStats outboundAudio, ref Models.OutboundVideoStats outboundVideo);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "RequestRefreshFrame")]
            internal static extern void RequestRefreshFrame(string id);

            /// <summary>
            /// bool arguments use the default 4-byte BOOL marshalling, as in CreateOffer.
            /// </summary>
            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "ScaleDownSendVideo")]
            internal static extern void ScaleDownSendVideo(string id, bool set);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "ScaleDownReceivedVideo")]
            internal static extern void ScaleDownReceivedVideo(string id, bool set);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "SetVideoReceiveFormat")]
            internal static extern void SetVideoReceiveFormat(string id, Models.VideoFormatType format);

            [DllImport(@"Video\WebRtcNativeLib.dll", EntryPoint = "CloseConnection")]
            internal static extern void CloseConnection(string id);
        }

        /// <summary>
        /// Unicode variant of LoadLibrary; SetLastError lets GetLastWin32Error report why a load
        /// failed.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Runs once, before the first use of any WebRtcLib member, so the preload happens before
        /// any wrapper reaches native code.
        /// </summary>
        static WebRtcLib()
        {
            EnsureNativeDependenciesLoaded();
        }

        private static void EnsureNativeDependenciesLoaded()
        {
            // Built from the application base directory, not the current directory, so it does not
            // depend on where the process started.
            string videoDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Video");
            string ffmpegPath = Path.Combine(videoDir, "ffmpeg.dll");
            // A missing dependency is only traced. The later native load then fails in Initialize.
            if (!File.Exists(ffmpegPath))
            {
                Trace.TraceError($"WebRtcLib: native dependency not found: {ffmpegPath}");
                return;
            }
            // Loading by full path means that if a later DLL imports ffmpeg.dll by name, the
            // Windows loader can reuse the module already loaded instead of searching for it.
            if (LoadLibrary(ffmpegPath) == IntPtr.Zero)
            {
                // The Win32 error is read right after the failed call, before another call could
                // overwrite it.
                Trace.TraceError($"WebRtcLib: LoadLibrary failed for {ffmpegPath} (Win32={Marshal.GetLastWin32Error()})");
            }
        }

        public static void Initialize()
        {
            // Traced before entering native code, so the log shows the attempt even when loading
            // fails.
            Trace.TraceInformation($"{nameof(WebRtcLib)}.{nameof(Initialize)}()");
            try
            {
                NativeMethods.Initialize();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(Initialize)} failed: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Calls the native Dispose for the whole library; failures are traced and swallowed, so
        /// shutdown goes on.
        /// </summary>
        public static void Terminate()
        {
            Trace.TraceInformation($"{nameof(WebRtcLib)}.{nameof(Terminate)}()");
            try
            {
                NativeMethods.Dispose();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(Terminate)} failed: {ex}");
            }
        }

        /// <summary>
        /// A failure is only traced, so PeerConnection's constructor completes even when native
        /// creation failed.
        /// </summary>
        public static void CreateConnection(string connectionId, ConnectionStateCallback connectionStateCallback, DescriptionCallback descriptionCallback, IceCandidateCallback candidateCallback, AudioCallback audioCallback, VideoCallback videoCallback)
        {
            Trace.TraceInformation($"{nameof(WebRtcLib)}.{nameof(CreateConnection)}(connectionId:{connectionId})");
            try
            {
                NativeMethods.CreateConnection(connectionId, connectionStateCallback, descriptionCallback, candidateCallback, audioCallback, videoCallback);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(CreateConnection)} failed: {ex}");
            }
        }

        /// <summary>
        /// Traced with the id so creation, close and dispose of one connection can be matched in
        /// the log.
        /// </summary>
        public static void DisposeConnection(string connectionId)
        {
            Trace.TraceInformation($"{nameof(WebRtcLib)}.{nameof(DisposeConnection)}(connectionId:{connectionId})");
            try
            {
                NativeMethods.DisposeConnection(connectionId);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(DisposeConnection)} failed: {ex}");
            }
        }

        /// <summary>
        /// Unlike the connection lifecycle wrappers, this one traces only on failure.
        /// </summary>
        public static void SetConfiguration(string connectionId, ref Models.PeerConnectionConfig config)
        {
            try
            {
                NativeMethods.SetConfiguration(connectionId, ref config);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SetConfiguration)} failed: {ex}");
            }
        }

        /// <summary>
        /// Called from a thread-pool task in PeerConnection, so the traced error is the only sign
        /// that an offer was not made.
        /// </summary>
        public static void CreateOffer(string connectionId, bool addAudio, bool addVideo)
        {
            try
            {
                NativeMethods.CreateOffer(connectionId, addAudio, addVideo);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(CreateOffer)} failed: {ex}");
            }
        }

        /// <summary>
        /// type and sdp pass through unchanged; nothing checks them here.
        /// </summary>
        public static void SetDescription(string connectionId, string type, string sdp)
        {
            try
            {
                NativeMethods.SetDescription(connectionId, type, sdp);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SetDescription)} failed: {ex}");
            }
        }

        /// <summary>
        /// candidate receives the Sdp field of PeerConnection's ICE args.
        /// </summary>
        public static void SetIceCandidate(string connectionId, string sdpMid, int sdpMLineIndex, string candidate)
        {
            try
            {
                NativeMethods.SetIceCandidate(connectionId, sdpMid, sdpMLineIndex, candidate);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SetIceCandidate)} failed: {ex}");
            }
        }

        /// <summary>
        /// PeerConnection calls this under its buffer lock, so the native call finishes before that
        /// buffer can be freed.
        /// </summary>
        public static void SendAudio(string id, IntPtr audioData, int bitsPerSample, int sampleRate, int numberOfChannels, int numberOfFrames)
        {
            try
            {
                NativeMethods.SendAudio(id, audioData, bitsPerSample, sampleRate, numberOfChannels, numberOfFrames);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SendAudio)} failed: {ex}");
            }
        }

        /// <summary>
        /// timestampUs defaults to 0 when a caller gives none.
        /// </summary>
        public static void SendVideo(string id, IntPtr data, int dataSize, int width, int height, int stride, Models.VideoFormatType format, long timestampUs = 0)
        {
            try
            {
                NativeMethods.SendVideo(id, data, dataSize, width, height, stride, format, timestampUs);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SendVideo)} failed: {ex}");
            }
        }

        /// <summary>
        /// On failure the ref structs keep the values they had when passed in; PeerConnection
        /// passes defaults.
        /// </summary>
        public static void GetStats(string id, ref Models.InboundAudioStats inboundAudio, ref Models.InboundVideoStats inboundVideo, ref Models.OutboundAudioStats outboundAudio, ref Models.OutboundVideoStats outboundVideo)
        {
            try
            {
                NativeMethods.GetStats(id, ref inboundAudio, ref inboundVideo, ref outboundAudio, ref outboundVideo);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(GetStats)} failed: {ex}");
            }
        }

        /// <summary>
        /// set switches the option on or off for this connection only.
        /// </summary>
        public static void ScaleDownSendVideo(string id, bool set)
        {
            try
            {
                NativeMethods.ScaleDownSendVideo(id, set);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(ScaleDownSendVideo)} failed: {ex}");
            }
        }

        public static void ScaleDownReceivedVideo(string id, bool set)
        {
            try
            {
                NativeMethods.ScaleDownReceivedVideo(id, set);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(ScaleDownReceivedVideo)} failed: {ex}");
            }
        }

        /// <summary>
        /// Chooses the pixel format of frames later delivered through the video callback.
        /// </summary>
        public static void SetVideoReceiveFormat(string id, Models.VideoFormatType format)
        {
            try
            {
                NativeMethods.SetVideoReceiveFormat(id, format);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(SetVideoReceiveFormat)} failed: {ex}");
            }
        }

        /// <summary>
        /// Takes only the id; nothing is returned.
        /// </summary>
        public static void RequestRefreshFrame(string connectionId)
        {
            try
            {
                NativeMethods.RequestRefreshFrame(connectionId);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(RequestRefreshFrame)} failed: {ex}");
            }
        }

        /// <summary>
        /// Runs inside PeerConnection's close task; since failures are caught here, that task
        /// completes normally and Dispose's wait sees it as finished.
        /// </summary>
        public static void CloseConnection(string connectionId)
        {
            Trace.TraceInformation($"{nameof(WebRtcLib)}.{nameof(CloseConnection)}(connectionId:{connectionId})");
            try
            {
                NativeMethods.CloseConnection(connectionId);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"{nameof(WebRtcLib)}.{nameof(CloseConnection)} failed: {ex}");
            }
        }
    }
}
