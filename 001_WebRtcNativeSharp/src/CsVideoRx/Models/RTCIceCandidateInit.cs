/*
 * Holds an ICE candidate that WebRtcClient.SetIceCandidate copies into native event args, dropping
 * UsernameFragment.
 */
namespace CsWebRtcReceiver.Models
{
    public class RTCIceCandidateInit
    {
        public string Candidate { get; set; }
        public string SdpMid { get; set; }
        public int SdpMLineIndex { get; set; }
        public string UsernameFragment { get; set; }
    }
}
