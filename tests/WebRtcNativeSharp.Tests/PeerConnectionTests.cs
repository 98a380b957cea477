/*
 * Checks PeerConnection in loopback. Connect creates an offer and sets its own SDP back as the
 * answer, then waits up to five seconds for the Connected state. SendFrame sends a seeded random
 * I420 frame from a pinned buffer. The tests assert right after the send calls, so they expect the
 * receive events to have been raised by then.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using WebRtcNativeSharp;
using WebRtcNativeSharp.Models;
using Xunit;

public class PeerConnectionTests
{
    /// <summary>
    /// An I420 frame is the W×H luma plane plus two quarter-size chroma planes: 64 × 48 × 3 / 2 =
    /// 4608 bytes.
    /// </summary>
    const int W = 64, H = 48, Size = W * H * 3 / 2;

    static PeerConnection Connect()
    {
        var pc = new PeerConnection();
        var connected = new ManualResetEventSlim();
        pc.ConnectionStateChange += (s, state) => { if (state == ConnectionState.Connected) connected.Set(); };
        // Returning the offer's own SDP as the answer connects the connection to itself.
        pc.Description += (s, e) => pc.SetDescription(new DescriptionEventArgs { Type = "answer", Sdp = e.Sdp });
        pc.CreateOffer();
        Assert.True(connected.Wait(5000));
        return pc;
    }

    static byte[] SendFrame(PeerConnection pc)
    {
        var frame = new byte[Size];
        // Seed 1 makes the frame content repeatable.
        new Random(1).NextBytes(frame);
        // Pinning keeps the array in place while native code reads it through the pointer, and the
        // handle is freed after the send; the stride equals the width W.
        var handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
        pc.SendI420Video(handle.AddrOfPinnedObject(), Size, W, H, W);
        handle.Free();
        return frame;
    }

    [Fact]
    public void OfferRaisesDescriptionAndLoopbackCandidate()
    {
        using (var pc = new PeerConnection())
        {
            DescriptionEventArgs description = null;
            IceCandidateEventArgs candidate = null;
            var gotDescription = new ManualResetEventSlim();
            var gotCandidate = new ManualResetEventSlim();
            pc.Description += (s, e) => { description = e; gotDescription.Set(); };
            pc.IceCandidate += (s, e) => { candidate = e; gotCandidate.Set(); };
            // Without audio, the SDP has a video section only.
            pc.CreateOffer(addAudio: false);
            Assert.True(gotDescription.Wait(5000) && gotCandidate.Wait(5000));
            Assert.Equal("offer", description.Type);
            Assert.Contains("m=video", description.Sdp);
            Assert.DoesNotContain("m=audio", description.Sdp);
            Assert.Contains("127.0.0.1", candidate.Sdp);
        }
    }

    [Fact]
    public void AfterAnswerSentVideoAndAudioComeBackAndAreCounted()
    {
        using (var pc = Connect())
        {
            byte[] received = null;
            int width = 0, height = 0, audioSize = 0;
            pc.VideoReceived += (s, e) =>
            {
                width = e.Frame.Width; height = e.Frame.Height;
                received = new byte[e.Frame.Size];
                // Copies the frame bytes out of the native buffer inside the handler.
                Marshal.Copy(e.Frame.Data, received, 0, received.Length);
            };
            pc.AudioReceived += (s, e) => audioSize = e.Size;
            var sent = SendFrame(pc);
            // 480 samples of 16 bits give the 960 bytes reported as the received size.
            pc.SendAudio(new short[480]);
            Assert.Equal((W, H), (width, height));
            Assert.Equal(sent, received);
            Assert.Equal(960, audioSize);
            var stats = pc.GetStats();
            Assert.Equal(1, stats.OutboundVideoStats.FramesSent);
            Assert.Equal(1, stats.InboundVideoStats.FramesReceived);
            // The received byte count equals one whole frame, 4608 bytes.
            Assert.Equal(Size, stats.InboundVideoStats.BytesReceived);
            Assert.Equal(480, stats.InboundAudioStats.TotalSamplesReceived);
        }
    }

    [Fact]
    public void RequestRefreshFrameRedeliversTheLastFrame()
    {
        using (var pc = Connect())
        {
            int frames = 0;
            pc.VideoReceived += (s, e) => frames++;
            SendFrame(pc);
            // The refresh delivers the last frame again, making two deliveries in all.
            pc.RequestRefreshFrame();
            Assert.Equal(2, frames);
        }
    }

    [Fact]
    public void MaxVideoBufferHoldsOneFullHdI420Frame()
    {
        using (var pc = new PeerConnection())
            Assert.Equal(1920 * 1080 * 3 / 2, pc.GetMaxVideoBufferSize());
    }

    [Fact]
    public void DisposedConnectionIgnoresCalls()
    {
        var pc = new PeerConnection();
        var described = new ManualResetEventSlim();
        pc.Description += (s, e) => described.Set();
        // After Dispose the calls do nothing: no description arrives within 300 ms and the stats
        // stay at their default.
        pc.Dispose();
        pc.CreateOffer();
        pc.RequestRefreshFrame();
        Assert.False(described.Wait(300));
        Assert.Equal(default(WebRtcStats), pc.GetStats());
    }
}
