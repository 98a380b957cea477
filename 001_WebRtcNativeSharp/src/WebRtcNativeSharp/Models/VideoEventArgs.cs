/*
 * Carries one received VideoFrame to the VideoReceived handlers of a peer connection.
 */
namespace WebRtcNativeSharp.Models
{
    public class VideoEventArgs
    {
        public VideoFrame Frame { get; set; }
    }
}
