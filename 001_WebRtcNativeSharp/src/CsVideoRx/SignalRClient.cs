/*
 * Carries WebRTC signaling for a fixed set of numbered lines over one SignalR hub connection,
 * which reconnects automatically. The constructor builds the connection and registers a handler
 * for each incoming hub message. Each handler turns its message into a public event, and for the
 * NDI and video-transmit messages it first updates a per-line state array. Because of that order,
 * a subscriber that calls the Is… queries from inside the event already sees the new value.
 * Outgoing methods call hub methods that take the same line index. Connect must complete before
 * any outgoing call, and Disconnect stops the connection with a caller-supplied time limit.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using CsWebRtcReceiver.Models;
using WebRtcNativeSharp.Models;
using System.Diagnostics;

namespace CsVideoRx
{
    /// <summary>
    /// Holds the state flags for one line. SignalRClient keeps one instance per line index and
    /// changes it only through its private setters.
    /// </summary>
    public class LineStateInfo
    {
        public bool NdiStreamingActive { get; set; }
        public bool VideoTxStreamingPossible { get; set; }
        public bool ReservedVideoTxStream { get; set; }
    }


    public class SignalRClient
    {
        /// <summary>
        /// Raised when the hub sends "Start" for a line.
        /// </summary>
        public event Action<short> Start;

        /// <summary>
        /// Raised when the hub sends "HangUp". There is no hub message named "Stop".
        /// </summary>
        public event Action<short> Stop;

        public event Action<short, bool> NdiStreamingStateChange;

        public event Action<short, RTCSessionDescriptionInit> Description;

        public event Action<short, RTCIceCandidateInit> IceCandidate;
        /// <summary>
        /// Raised with true on "VideoRxStreamOpened" and with false on "VideoRxStreamBlocked",
        /// after the stored flag is updated.
        /// </summary>
        public event Action<short, bool> VideoTxStreamingPossible;
        public event Action<short, bool> VideoTxStreamReserved;
        public event Action<HybridClientWebRtcSettings> SetWebRtcSettings;

        private readonly HubConnection _connection;
        /// <summary>
        /// Indexed by line index, with valid entries from 0 to maxWebRtcClients - 1. Setters ignore
        /// indices beyond that range and the getters report false for them.
        /// </summary>
        private LineStateInfo[] _lineInfoState;

        public HubConnection Connection => _connection;

        /// <summary>
        /// Returns false both for a line whose flag is off and for an index past the end of the
        /// array. Callers therefore cannot tell an unknown line from an inactive one.
        /// </summary>
        public bool IsNdiStreaming(int lineIndex)
        {
            return _lineInfoState != null && lineIndex < _lineInfoState.Length && _lineInfoState[lineIndex].NdiStreamingActive;
        }
        private void SetNdiStreaming(int lineIndex, bool set)
        {
            if (_lineInfoState != null && lineIndex < _lineInfoState.Length)
            {
                _lineInfoState[lineIndex].NdiStreamingActive = set;
            }
        }
        public bool IsVideoTxStreamingPossible(int lineIndex)
        {
            return _lineInfoState != null && lineIndex < _lineInfoState.Length && _lineInfoState[lineIndex].VideoTxStreamingPossible;
        }

        private void SetVideoTxStreamingPossible(int lineIndex, bool possible)
        {
            if (_lineInfoState != null && lineIndex < _lineInfoState.Length)
            {
                _lineInfoState[lineIndex].VideoTxStreamingPossible = possible;
            }
        }
        public bool IsVideoTxStreamingReserved(int lineIndex)
        {
            return _lineInfoState != null && lineIndex < _lineInfoState.Length && _lineInfoState[lineIndex].ReservedVideoTxStream;
        }

        private void SetVideoTxStreamingReserved(int lineIndex, bool reserved)
        {
            if (_lineInfoState != null && lineIndex < _lineInfoState.Length)
            {
                _lineInfoState[lineIndex].ReservedVideoTxStream = reserved;
            }
        }
        /// <summary>
        /// All handlers are attached here, before Connect starts the connection, so no hub message
        /// is missed. A zero maxWebRtcClients gives an empty array, and then every Is… query
        /// returns false.
        /// </summary>
        public SignalRClient(string url, int maxWebRtcClients, bool acceptInsecureCertificates)
        {
            _lineInfoState = new LineStateInfo[maxWebRtcClients];
            if (_lineInfoState != null)
            {
                for (int i = 0; i < maxWebRtcClients; i++)
                {
                    _lineInfoState[i] = new LineStateInfo();
                }
            }
            var signalREndPoint = new Uri(new Uri(url), "hybridVideoWebRtcSignalingHub");
            Console.WriteLine($"*******\n\nsignalREndPoint : {signalREndPoint}\n\n*******");
            _connection = new HubConnectionBuilder()
            .WithUrl(signalREndPoint, (opts) =>
            {
                opts.CloseTimeout = TimeSpan.FromSeconds(2); // Shorter timeout for graceful shutdown close frame attempt
                // The factory receives the default handler. Only an HttpClientHandler has its
                // certificate check and protocols adjusted, and any other handler type is returned
                // unchanged.
                opts.HttpMessageHandlerFactory = (message) =>
                {
                    if (message is HttpClientHandler clientHandler)
                    {// accept only valid server certificates, unless insecure ones are accepted
                        // Otherwise the handler rejects any certificate with any policy error, so
                        // self-signed or name-mismatched hub certificates fail the connection.
                        clientHandler.ServerCertificateCustomValidationCallback +=
                                (sender, certificate, chain, sslPolicyErrors) => { return acceptInsecureCertificates || sslPolicyErrors == SslPolicyErrors.None; };

                        // Build an ordered list of all SslProtocols supported by the current framework version
                        var orderedSslProtocols = new List<SslProtocols>
                        {
                            SslProtocols.Tls,
                            SslProtocols.Tls11,
                            SslProtocols.Tls12,
                        };

                        // Tls13
                        orderedSslProtocols.Add(SslProtocols.Tls13);

                        // Cumulatively set supported protocols in order of value
                        var candidateValue = SslProtocols.None;
                        // The first candidate combines all four versions: Tls | Tls11 | Tls12 |
                        // Tls13.
                        foreach (var protocol in orderedSslProtocols)
                        {
                            candidateValue |= protocol;
                        }

                        // Each rejection drops the oldest protocol still in the list and retries.
                        // For example, if Tls | Tls11 | Tls12 | Tls13 throws, the next try is
                        // Tls11 | Tls12 | Tls13, then Tls12 | Tls13. If every combination throws,
                        // the list empties, candidateValue becomes None, the loop ends, and the
                        // handler keeps its default protocols.
                        while (candidateValue != SslProtocols.None)
                        {
                            try
                            {
                                // Some platforms (and .NET Core targets) will throw a NotSupportedException if
                                // assigning an SslProtocols value that includes an unsupported protocol version.
                                clientHandler.SslProtocols = candidateValue;
                                break;
                            }
                            catch (NotSupportedException)
                            {
                                // Rebuild value using the remaining supported protocols
                                candidateValue = SslProtocols.None;
                                orderedSslProtocols.RemoveAt(0);
                                foreach (var protocol in orderedSslProtocols)
                                {
                                    candidateValue |= protocol;
                                }
                            }
                        }
                    }
                    return message;
                };
            })
            .WithAutomaticReconnect()
            .Build();

            // These string names must match the method names the hub server sends. Note that
            // "HangUp" drives the Stop event.
            _connection.On<short>("Start", OnStart);
            _connection.On<short>("HangUp", OnHangUp);
            _connection.On<short, bool>("SetNdiStream", OnSetNdiStream);
            _connection.On<short, RTCSessionDescriptionInit>("Description", OnWebRtcDescription);
            _connection.On<short, RTCIceCandidateInit>("IceCandidate", OnWebRtcIceCandidate);

            // These messages use VideoRx names but update the video-transmit flags and events.
            _connection.On<short>("VideoRxStreamOpened", OnVideoRxStreamOpened);
            _connection.On<short>("VideoRxStreamBlocked", OnVideoRxStreamBlocked);
            _connection.On<short>("VideoRxStreamReserved", OnVideoRxStreamReserved);
            _connection.On<HybridClientWebRtcSettings>("SetWebRtcSettings", OnSetWebRtcSettings);

        }

        #region IDisposable
        ~SignalRClient()
        {
        }

        /// <summary>
        /// The connection is disposed only when disposing is true. The finalizer body is empty, so
        /// it never takes this path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _connection.DisposeAsync();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable


        /// <summary>
        /// Throws whatever StartAsync throws, and the success trace is written only after the
        /// connection has started.
        /// </summary>
        public async Task Connect()
        {
            await _connection.StartAsync();
            System.Diagnostics.Trace.TraceInformation("SignalR client connected!");

        }

        /// <summary>
        /// Returns true if StopAsync throws before returning a task, or if it finishes within
        /// timeoutMs, including when it faults. Returns false only on timeout. For example, with
        /// timeoutMs = 500 and a stop that takes 2 s, the result is false after about 500 ms.
        /// </summary>
        public async Task<bool> Disconnect(int timeoutMs)
        {
            Task stopTask;
            try
            {
                stopTask = _connection.StopAsync();
            }
            catch (Exception exc)
            {
                Trace.TraceInformation(exc.ToString());
                return true;
            }
            // Add a continuation to observe faults and prevent unobserved task exceptions.
            stopTask.ContinueWith(
                t => { var ex = t.Exception; /* observed */ },
                TaskContinuationOptions.OnlyOnFaulted);

            // Wait up to the provided timeout for StopAsync to complete.
            if (await Task.WhenAny(stopTask, Task.Delay(timeoutMs)).ConfigureAwait(false) != stopTask)
            {
                // Timed out - state unknown
                System.Diagnostics.Trace.TraceWarning("SignalR client: StopAsync did not finish within {0} ms", timeoutMs);
                // StopAsync keeps running after this return, and the continuation above still
                // observes any later fault.
                return false;
            }

            // If the stopTask ended because of an exception, log it (and still report disconnected)
            if (stopTask.IsFaulted)
            {
                Trace.TraceInformation(stopTask.Exception.ToString());
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("SignalR client disconnected!");
            }
            return true;
        }

        /// <summary>
        /// lineIndices is enumerated twice, once for the log text and once when the hub call
        /// serializes it, so a lazy sequence runs twice.
        /// </summary>
        public async Task UpdateLines(IEnumerable<short> lineIndices, string deviceName, int studio)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.UpdateLines(lineIndices: {0}, deviceName: {1}, studio: {2})", string.Join(",", lineIndices), deviceName, studio);
            await _connection.InvokeAsync("UpdateLines", lineIndices, deviceName, studio);
        }

        public async Task SetClientName(string clientName)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.SetClientName(clientName: {0})", clientName);
            await _connection.InvokeAsync("SetClientName", clientName);
        }

        /// <summary>
        /// The local reserved flag is set before the hub call. If InvokeAsync throws, the flag
        /// stays true.
        /// </summary>
        public async Task ReserveVideoStream(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.ReserveVideoStream(lineIndex: {0})", lineIndex);
            SetVideoTxStreamingReserved(lineIndex, true);
            await _connection.InvokeAsync("ReserveVideoStream", lineIndex);
        }

        /// <summary>
        /// The local flag is cleared only after the hub call completes. If InvokeAsync throws, the
        /// line still reads as reserved.
        /// </summary>
        public async Task FreeVideoStream(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.FreeVideoStream(lineIndex: {0})", lineIndex);
            await _connection.InvokeAsync("FreeVideoStream", lineIndex);
            SetVideoTxStreamingReserved(lineIndex, false);
        }

        /// <summary>
        /// Only the description type is traced, not its full content.
        /// </summary>
        public async Task SendDescription(short lineIndex, RTCSessionDescriptionInit description)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.SendDescription(lineIndex: {0}, description: {1})", lineIndex, description.Type);
            await _connection.InvokeAsync("Description", lineIndex, description);
        }

        public async Task SendIceCandidate(short lineIndex, RTCIceCandidateInit candidate)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.SendIceCandidate(lineIndex: {0}, candidate: {1})", lineIndex, candidate.Candidate);
            await _connection.InvokeAsync("IceCandidate", lineIndex, candidate);
        }

        private void OnStart(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnStart(lineIndex: {0})", lineIndex);
            Start?.Invoke(lineIndex);
        }

        private void OnHangUp(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnHangUp(lineIndex: {0})", lineIndex);
            Stop?.Invoke(lineIndex);
        }

        /// <summary>
        /// Updates the stored flag before raising the event. Unlike the other handlers, it writes
        /// no trace.
        /// </summary>
        private void OnSetNdiStream(short lineIndex, bool ndiStreamingActive)
        {
            SetNdiStreaming(lineIndex, ndiStreamingActive);
            NdiStreamingStateChange?.Invoke(lineIndex, ndiStreamingActive);
        }

        private void OnWebRtcDescription(short lineIndex, RTCSessionDescriptionInit description)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnWebRtcDescription(lineIndex: {0}, description: {1})", lineIndex, description.Type);
            Description?.Invoke(lineIndex, description);
        }

        private void OnWebRtcIceCandidate(short lineIndex, RTCIceCandidateInit iceCandidate)
        {
            Trace.TraceInformation("SignalRClient.OnWebRtcIceCandidate(lineIndex: {0}, candidate: {1})", lineIndex, iceCandidate.Candidate);
            IceCandidate?.Invoke(lineIndex, iceCandidate);
        }

        /// <summary>
        /// Opening a stream also clears any reservation. Both flags are stored first, then the two
        /// events fire in the order possible, then reserved.
        /// </summary>
        private void OnVideoRxStreamOpened(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnVideoRxStreamOpened(lineIndex: {0})", lineIndex);
            SetVideoTxStreamingPossible(lineIndex, true);
            SetVideoTxStreamingReserved(lineIndex, false);
            VideoTxStreamingPossible?.Invoke(lineIndex, true);
            VideoTxStreamReserved?.Invoke(lineIndex, false);
        }

        /// <summary>
        /// Leaves the reserved flag and event untouched, so a line can read as reserved while
        /// transmit is not possible.
        /// </summary>
        private void OnVideoRxStreamBlocked(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnVideoRxStreamBlocked(lineIndex: {0})", lineIndex);
            SetVideoTxStreamingPossible(lineIndex, false);
            VideoTxStreamingPossible?.Invoke(lineIndex, false);
        }

        /// <summary>
        /// This message comes from the hub, so a reservation can be recorded without
        /// ReserveVideoStream being called locally.
        /// </summary>
        private void OnVideoRxStreamReserved(short lineIndex)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnVideoRxStreamReserved(lineIndex: {0})", lineIndex);
            SetVideoTxStreamingReserved(lineIndex, true);
            VideoTxStreamReserved?.Invoke(lineIndex, true);
        }

        /// <summary>
        /// Passes the settings object straight to subscribers. No state is stored here, so a
        /// subscriber added later does not receive earlier settings.
        /// </summary>
        private void OnSetWebRtcSettings(HybridClientWebRtcSettings webRtcSettings)
        {
            System.Diagnostics.Trace.TraceInformation("SignalRClient.OnSetWebRtcSettings(...)");
            SetWebRtcSettings?.Invoke(webRtcSettings);
        }
    }
}
