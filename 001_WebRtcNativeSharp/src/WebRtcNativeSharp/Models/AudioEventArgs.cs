/*
 * Holds received 16-bit samples; Size is bytes, and Data may run longer.
 */
namespace WebRtcNativeSharp.Models
{
    public class AudioEventArgs
    {
        public short[] Data { get; set; }
        public int Size { get; set; }
    }
}
