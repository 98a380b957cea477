using System.Runtime.InteropServices;

namespace WebRtcNativeSharp.Models
{
    /// <summary>
    /// Native layout; the strings go as ANSI char pointers, and an empty TurnUrl means no TURN server.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PeerConnectionConfig
    {
        public string StunServer { get; set; }
        public int MinPort { get; set; }
        public int MaxPort { get; set; }
        public string TurnUrl { get; set; }
        public string TurnUsername { get; set; }
        public string TurnPassword { get; set; }
    }
}
