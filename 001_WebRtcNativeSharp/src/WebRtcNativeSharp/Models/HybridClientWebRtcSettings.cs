/*
 * Plain settings shapes for a WebRTC client: one STUN server, an RTP port range given by a minimum
 * and maximum port, and any number of TURN servers.
 */
using System.Collections.Generic;

namespace WebRtcNativeSharp.Models
{
    public class HybridClientWebRtcSettings
    {
        public string StunServer { get; set; }
        public HybridClientWebRtcRtpPortRangeSettings RtpPortRange { get; set; }
        /// <summary>
        /// May hold zero or more entries, each with its own URL and credentials.
        /// </summary>
        public IEnumerable<HybridClientWebRtcTurnServerSettings> TurnServers { get; set; }
    }

    public class HybridClientWebRtcRtpPortRangeSettings
    {
        public int MinPort { get; set; }
        public int MaxPort { get; set; }
    }

    public class HybridClientWebRtcTurnServerSettings
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
