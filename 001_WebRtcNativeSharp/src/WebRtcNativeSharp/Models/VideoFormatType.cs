/*
 * Pixel layouts that SendVideo accepts, stored as int with I420 as 0.
 */
namespace WebRtcNativeSharp.Models
{
    public enum VideoFormatType : int
    {
        I420,
        NV12,
        I422,
        UYVY,
    }
}
