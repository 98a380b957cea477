/*
 * States of a peer connection, stored as int from 0 (New) to 5 (Closed).
 */
namespace WebRtcNativeSharp.Models
{
    public enum ConnectionState : int
    {
        New,
        Connecting,
        Connected,
        Disconnected,
        Failed,
        Closed,
    }
}
