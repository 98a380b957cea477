/*
 * Wraps one native PeerConnection for a single line index. It turns the receiver's
 * session-description and candidate models into native event args. It re-raises every native event
 * with that index in front, so one handler can serve several clients. Configuration, offer
 * creation, remote descriptions, candidates, outgoing video and stats all go to the same
 * connection, which is created together with the client and released in Dispose.
 */
using System;
using System.Linq;
using CsWebRtcReceiver.Models;
using WebRtcNativeSharp;
using WebRtcNativeSharp.Models;

namespace CsWebRtcReceiver
{
    /// <summary>
    /// The WebRTC client of one line: owns one PeerConnection and forwards its events with the line index.
    /// </summary>
    public class WebRtcClient : IDisposable
    {
        private readonly short _lineIndex;
        private readonly PeerConnection _peerConnection = new PeerConnection();

        public event Action<short, DescriptionEventArgs> Description;
        public event Action<short, IceCandidateEventArgs> IceCandidate;
        public event Action<short, VideoEventArgs> VideoReceived;

        public WebRtcClient(short lineIndex)
        {
            _lineIndex = lineIndex;
            // Each handler drops the native sender and puts the line index first; because of the
            // null-conditional invoke, an event with no subscriber is simply ignored.
            _peerConnection.Description += (s, e) => Description?.Invoke(_lineIndex, e);
            _peerConnection.IceCandidate += (s, e) => IceCandidate?.Invoke(_lineIndex, e);
            _peerConnection.VideoReceived += (s, e) => VideoReceived?.Invoke(_lineIndex, e);
        }

        public void SetConfiguration(HybridClientWebRtcSettings settings)
        {
            // The native config holds one TURN server: the first one given.
            HybridClientWebRtcTurnServerSettings turn = settings.TurnServers?.FirstOrDefault();
            _peerConnection.SetConfiguration(new PeerConnectionConfig
            {
                StunServer = settings.StunServer ?? "",
                MinPort = settings.RtpPortRange?.MinPort ?? 0,
                MaxPort = settings.RtpPortRange?.MaxPort ?? 0,
                TurnUrl = turn?.Url ?? "",
                TurnUsername = turn?.Username ?? "",
                TurnPassword = turn?.Password ?? "",
            });
        }

        public void StartConnection()
        {
            // The offer asks for video only, with no audio track.
            _peerConnection.CreateOffer(addAudio: false, addVideo: true);
        }

        public void SetDescription(RTCSessionDescriptionInit description)
        {
            _peerConnection.SetDescription(new DescriptionEventArgs { Type = description.Type, Sdp = description.Sdp });
        }

        public void SetIceCandidate(RTCIceCandidateInit candidate)
        {
            // The candidate text goes into Sdp; UsernameFragment has no native field and is not
            // passed on.
            _peerConnection.SetIceCandidate(new IceCandidateEventArgs { SdpMid = candidate.SdpMid, SdpMLineIndex = candidate.SdpMLineIndex, Sdp = candidate.Candidate });
        }

        public void SendVideo(IntPtr data, int dataSize, int width, int height, int stride, VideoFormatType format)
        {
            _peerConnection.SendVideo(data, dataSize, width, height, stride, format);
        }

        public WebRtcStats GetStats()
        {
            return _peerConnection.GetStats();
        }

        public void Dispose()
        {
            // The connection is closed before the native object is released.
            _peerConnection.CloseConnection();
            _peerConnection.Dispose();
        }
    }
}
