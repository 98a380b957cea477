/*
 * Each test runs against its own hub process and client, because xUnit creates a new instance of
 * the class per test. The constructor picks a free loopback port, starts the built hub with
 * dotnet, polls the hub's clients endpoint until it answers, and hooks the client's two events to
 * a message collection and a frame queue. WaitMessage consumes the messages in order.
 * SendUntilReceived resends the one unmanaged I420 buffer until a matching frame comes back. Tests
 * steer the hub through HTTP posts and read its registered peers back. Dispose tears down the
 * client, then the hub, then the buffer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using CsVideoRx;
using WebRtcNativeSharp.Models;
using Xunit;
using Frame = CsVideoRx.CsSignalRVideoRxClient.RxVideoEventArgs;

// Each test starts the signalling hub stand-in on a free loopback port and uses the client as the host program does.
public class CsSignalRVideoRxClientTests : IDisposable
{
    /// <summary>
    /// One I420 frame is a 64×48 luma plane of 3072 bytes plus two 32×24 chroma planes of 768 bytes
    /// each, 4608 bytes in all.
    /// </summary>
    const int W = 64, H = 48, Size = W * H * 3 / 2;
    readonly HttpClient _http = new HttpClient();
    readonly Process _hub;
    readonly string _url;
    /// <summary>
    /// The line count: GetWebRtcStats(-1) is expected to list 16 entries for this client.
    /// </summary>
    readonly CsSignalRVideoRxClient _client = new CsSignalRVideoRxClient(16);
    /// <summary>
    /// A blocking collection, so that WaitMessage can wait up to 10 s for each next message.
    /// </summary>
    readonly BlockingCollection<string> _messages = new BlockingCollection<string>();
    readonly ConcurrentQueue<Frame> _frames = new ConcurrentQueue<Frame>();
    /// <summary>
    /// Every SendVideo passes this one buffer, and it is freed only in Dispose; the tests check
    /// sizes, strides and counts, never pixel contents.
    /// </summary>
    readonly IntPtr _frame = Marshal.AllocHGlobal(Size);

    public CsSignalRVideoRxClientTests()
    {
        // Binding to port 0 lets the system choose a free port, and the listener is stopped so the
        // hub can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _url = $"http://127.0.0.1:{port}/";
        // The test output folder is bin/Debug/net10.0, so going up five levels reaches the
        // repository root; the hub project must already be built in Debug.
        string hub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SignalingHub/bin/Debug/net10.0/SignalingHub.dll");
        // Standard output is redirected and read asynchronously by BeginOutputReadLine, so the hub
        // never blocks on a full pipe; with no handler attached, the lines are dropped.
        _hub = Process.Start(new ProcessStartInfo("dotnet", $"\"{hub}\" {port} stun:127.0.0.1:3478 50000 50100") { UseShellExecute = false, RedirectStandardOutput = true });
        _hub.BeginOutputReadLine();
        // A refused connection surfaces from .Result as an AggregateException, which counts as not
        // ready yet; any other exception fails the test.
        Until(() => { try { Peers(); return true; } catch (AggregateException) { return false; } });
        // Messages are kept in the form "32/0/3 Running", which WaitMessage matches by prefix.
        _client.SendMsgHandler += (type, msg, code, text) => _messages.Add($"{type}/{msg}/{code} {text}");
        _client.RxVideoHandler += (sender, e) => _frames.Enqueue(e);
    }

    public void Dispose()
    {
        // The client is disposed before the hub is killed and before the frame buffer it was
        // handed is freed.
        _client.Dispose();
        _hub.Kill();
        _hub.WaitForExit(5000);
        Marshal.FreeHGlobal(_frame);
    }

    /// <summary>
    /// Polls every 50 ms and fails the test once 10 s have passed with the condition still false.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            Thread.Sleep(50);
        }
    }

    JsonElement[] Peers() => JsonDocument.Parse(_http.GetStringAsync(_url + "clients").Result).RootElement.EnumerateArray().ToArray();

    void Post(string path) => _http.PostAsync(_url + path, null).Result.EnsureSuccessStatusCode();

    void SetParameter(string lineMask, string clientName = "Tests")
    {
        var parameters = new List<string> { _url, "Device1", "0", "1", lineMask };
        _client.SetParameter(4, ref parameters, clientName, 0, false, out _);
    }

    void Start(string lineMask)
    {
        SetParameter(lineMask);
        _client.StartRxVideoClient();
        WaitMessage("32/0/3 Running");
    }

    void WaitMessage(string start)
    {
        string message;
        // Messages that do not match are consumed and lost, so waits must follow the order in
        // which the client reports them.
        do Assert.True(_messages.TryTake(out message, 10000), "no message " + start); while (!message.StartsWith(start));
    }

    // Sends frames on the line until one comes back through RxVideoHandler.
    Frame SendUntilReceived(short line, bool ndi = false)
    {
        // Each poll sends one more frame and then drains the queue, dropping frames whose NDI flag
        // differs; the line of the returned frame is not checked here.
        Frame frame = null;
        Until(() =>
        {
            _client.SendVideo(line, _frame, Size, W, H, W, VideoFormatType.I420);
            while (_frames.TryDequeue(out frame)) if (frame.IsNdiOutput == ndi) return true;
            return false;
        });
        return frame;
    }

    [Fact]
    public void StartReportsStartingThenRunningAndRegistersWithTheHub()
    {
        SetParameter("3");
        _client.StartRxVideoClient();
        WaitMessage("32/0/1 starting (" + _url);
        WaitMessage("32/0/3 Running");
        JsonElement peer = Peers().Single();
        Assert.Equal("Tests Device1 1 0,1", $"{peer.GetProperty("name")} {peer.GetProperty("device")} {peer.GetProperty("studio")} {string.Join(",", peer.GetProperty("lines").EnumerateArray())}");
    }

    [Fact]
    public void StartedLineDeliversFramesWithTheNdiFlagTheHubSet()
    {
        Start("2");
        Post("ndi/1/true");
        Frame frame = SendUntilReceived(1, ndi: true);
        Assert.Equal(((short)1, VideoFormatType.I420, W, H, Size, W, W / 2, W / 2),
            (frame.LineIndex, frame.Format, frame.Width, frame.Height, frame.VideoDataLength, frame.StrideY, frame.StrideU, frame.StrideV));
    }

    [Fact]
    public void TxStreamMessagesAndAnEmptyFrameFreesTheReservation()
    {
        Start("1");
        _client.ReserveVideoStream(0);
        WaitMessage("131/0/1 TX Video reserved");
        // A null pointer with length 0 is the empty frame that ends the reservation, reported as
        // "possible" and then "free".
        _client.SendVideo(0, IntPtr.Zero, 0, W, H, W, VideoFormatType.I420);
        WaitMessage("130/0/1 TX Video possible");
        WaitMessage("131/0/0 TX Video free");
        Post("blocked/0");
        WaitMessage("130/0/0 TX Video locked");
    }

    [Fact]
    public void StatsJsonForOneLineAndForAllLines()
    {
        Start("1");
        SendUntilReceived(0);
        // another instance with fewer lines leaves this one's line count as it is
        new CsSignalRVideoRxClient(2);
        Assert.True(_client.GetWebRtcStats(0, out string json));
        JsonElement line = JsonDocument.Parse(json).RootElement;
        Assert.Equal(1, line.GetProperty("outbound").GetProperty("FramesSent").GetInt64());
        Assert.Equal(W, line.GetProperty("inbound").GetProperty("FrameWidth").GetInt32());
        Assert.True(_client.GetWebRtcStats(-1, out json));
        JsonElement[] all = JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
        // The count is still 16 from this instance's constructor, not the 2 of the other instance.
        Assert.Equal(16, all.Length);
        Assert.Equal(new long[] { 1, 0 }, all.Take(2).Select(s => s.GetProperty("FramesReceived").GetInt64()));
    }

    [Fact]
    public void ChangingLinesOrClientNameWhileRunningReachesTheHub()
    {
        Start("3");
        SetParameter("5", "Renamed");
        Until(() => Peers().Single().GetProperty("name").GetString() == "Renamed");
        Assert.Equal("0,2", string.Join(",", Peers().Single().GetProperty("lines").EnumerateArray()));
        SendUntilReceived(2);
        // the dropped line 1 is hung up by the hub, line 0 goes on, and line 1 added back delivers again
        Until(() => !_client.GetWebRtcStats(1, out _));
        _client.SendVideo(1, _frame, Size, W, H, W, VideoFormatType.I420);
        Assert.Equal(0, SendUntilReceived(0).LineIndex);
        SetParameter("7", "Renamed");
        Assert.Equal(1, SendUntilReceived(1).LineIndex);
    }

    [Fact]
    public void HangUpTearsTheLineDown()
    {
        Start("1");
        SendUntilReceived(0);
        Post("hangup/0");
        Until(() => !_client.GetWebRtcStats(0, out _));
        _client.SendVideo(0, _frame, Size, W, H, W, VideoFormatType.I420);
        Assert.Empty(_frames);
    }

    [Fact]
    public void StopEndsTheRunAndReStartRunsAgain()
    {
        Start("1");
        _client.Stop(true);
        WaitMessage("32/0/4 Stopping");
        WaitMessage("32/0/0 Not running");
        WaitMessage("32/0/8 Killed by Stop");
        Assert.False(_client.Running);
        Until(() => Peers().Length == 0);
        _client.ReStartRxVideoClient(false);
        WaitMessage("32/0/3 Running");
        SendUntilReceived(0);
    }

    [Fact]
    public void SecondStartWithTheSameAddressDoesNothing()
    {
        Start("1");
        while (_messages.TryTake(out _)) { }
        _client.StartRxVideoClient();
        Assert.Empty(_messages);
        Assert.True(_client.Running);
        Assert.Single(Peers());
    }

    [Fact]
    public void DisposeEndsTheRunAndLeavesTheHub()
    {
        Start("1");
        SendUntilReceived(0);
        _client.Dispose();
        // The message is already present when Dispose returns; the class's Dispose later disposes
        // the client a second time.
        Assert.Contains("32/0/0 Not running", _messages);
        Assert.False(_client.Running);
        Assert.False(_client.GetWebRtcStats(0, out _));
        Until(() => Peers().Length == 0);
    }
}
