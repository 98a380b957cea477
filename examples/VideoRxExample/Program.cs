// The host program's part: receives video through CsSignalRVideoRxClient, signalling through the hub at the given URL.
// Usage: mono VideoRxExample.exe [hubUrl (ends with /)] [deviceName] [lineMask]
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using CsVideoRx;
using WebRtcNativeSharp.Models;

class Program
{
    static void Main(string[] args)
    {
        var parameters = new List<string>
        {
            args.Length > 0 ? args[0] : "http://127.0.0.1:5000/", args.Length > 1 ? args[1] : "Device1", "0", "1", args.Length > 2 ? args[2] : "3",
        };
        var running = new ManualResetEventSlim();
        var received = new ManualResetEventSlim();
        var client = new CsSignalRVideoRxClient(16);
        client.SendMsgHandler += (type, msg, code, text) =>
        {
            Console.WriteLine($"message {type}/{msg} code {code}: {text}");
            if (type == 32 && code == 3) running.Set();
        };
        client.RxVideoHandler += (sender, e) =>
        {
            Console.WriteLine($"frame line {e.LineIndex}: {e.Width}x{e.Height} {e.Format}, {e.VideoDataLength} bytes, " +
                $"strides {e.StrideY}/{e.StrideU}/{e.StrideV}, first byte {Marshal.ReadByte(e.VideoDataPtr)}, NDI {e.IsNdiOutput}");
            received.Set();
        };
        client.SetParameter(4, ref parameters, "Example", 1, false, out bool modified);
        client.StartRxVideoClient();
        if (!running.Wait(20000)) Console.WriteLine("not running");

        // A test card (I420, luma ramp) goes out on line 0; the far end sends it back once the line is connected.
        int width = 320, height = 240, size = width * height * 3 / 2;
        byte[] card = new byte[size];
        for (int i = 0; i < size; i++) card[i] = (byte)(i < width * height ? 16 + i % width * 219 / width : 128);
        IntPtr frame = Marshal.AllocHGlobal(size);
        Marshal.Copy(card, 0, frame, size);
        for (int i = 0; i < 100 && !received.IsSet; i++)
        {
            client.SendVideo(0, frame, size, width, height, width, VideoFormatType.I420);
            Thread.Sleep(100);
        }
        for (int i = 0; i < 3; i++) client.SendVideo(0, frame, size, width, height, width, VideoFormatType.I420);

        client.ReserveVideoStream(0);
        Thread.Sleep(500);
        // A frame of size 0 is "no signal": it frees the reservation.
        client.SendVideo(0, IntPtr.Zero, 0, width, height, width, VideoFormatType.I420);
        Thread.Sleep(500);

        client.GetWebRtcStats(0, out string line0);
        Console.WriteLine("stats line 0: " + line0);
        client.GetWebRtcStats(-1, out string all);
        Console.WriteLine("stats all lines: " + all);

        client.Stop(true);
        client.Dispose();
        Marshal.FreeHGlobal(frame);
    }
}
