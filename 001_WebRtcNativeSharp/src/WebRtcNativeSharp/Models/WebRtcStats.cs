/*
 * Packet, byte, sample and frame counters for both directions of audio and video, as returned by
 * PeerConnection.GetStats through WebRtcClient.GetStats.
 */
using System.Runtime.InteropServices;

namespace WebRtcNativeSharp.Models
{
    public struct WebRtcStats
    {
        public InboundAudioStats InboundAudioStats { get; set; }
        public InboundVideoStats InboundVideoStats { get; set; }
        public OutboundAudioStats OutboundAudioStats { get; set; }
        public OutboundVideoStats OutboundVideoStats { get; set; }
    }

    /// <summary>
    /// Sequential layout keeps these fields in declaration order when marshalled, so each struct
    /// must list its fields in the same order as the native data it is read from.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InboundAudioStats
    {
        public long PacketsReceived { get; set; }
        public long BytesReceived { get; set; }
        public long TotalSamplesReceived { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OutboundAudioStats
    {
        public long PacketsSent { get; set; }
        public long BytesSent { get; set; }
        public long TotalSamplesSent { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct InboundVideoStats
    {
        public long PacketsReceived { get; set; }
        public long BytesReceived { get; set; }
        public long FramesReceived { get; set; }
        /// <summary>
        /// FrameWidth and FrameHeight are 4-byte ints placed between 8-byte long counters and a
        /// double, so field widths matter to the layout as much as their order does.
        /// </summary>
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public double FramesPerSecond { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OutboundVideoStats
    {
        public long PacketsSent { get; set; }
        public long BytesSent { get; set; }
        public long FramesSent { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public double FramesPerSecond { get; set; }
    }
}
