using System;
using System.Runtime.InteropServices;

namespace WebRtcNativeSharp.Models
{
    /// <summary>
    /// Native layout; Data stays valid only while the video callback runs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VideoFrame
    {
        public int Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public IntPtr Data { get; set; }
        public int Size { get; set; }
        public long Timestamp { get; set; }
    }
}
