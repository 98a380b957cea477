/*
 * Session description type and SDP text that WebRtcClient.SetDescription passes to the peer
 * connection.
 */
namespace CsWebRtcReceiver.Models
{
    public class RTCSessionDescriptionInit
    {
        public string Type { get; set; }
        public string Sdp { get; set; }
    }
}
