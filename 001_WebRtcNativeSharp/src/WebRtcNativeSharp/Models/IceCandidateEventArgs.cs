/*
 * Native ICE candidate: media id, m-line index and the candidate text in Sdp.
 */
namespace WebRtcNativeSharp.Models
{
    public class IceCandidateEventArgs
    {
        public string SdpMid { get; set; }
        public int SdpMLineIndex { get; set; }
        public string Sdp { get; set; }
    }
}
