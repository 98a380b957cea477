// Stands in for the cloud signalling server of CsVideoRx: the SignalR hub /hybridVideoWebRtcSignalingHub on 127.0.0.1.
// Usage: SignalingHub <port> <stunServer> <minPort> <maxPort> [<turnUrl> <turnUser> <turnPassword>]...
// What a remote side does is triggered over HTTP: POST /hangup/{line}, /ndi/{line}/{true|false} (also told to clients
// that join later), /blocked/{line}, /opened/{line}; GET /clients shows what each connected client has sent.
// A line that a client drops from its lines in UpdateLines is hung up for it and forgotten, so adding it back starts it again.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;

var turns = args.Skip(4).Chunk(3).Select(t => new TurnServer(t[0], t[1], t[2])).ToArray();
var settings = new WebRtcSettings(args[1], new PortRange(int.Parse(args[2]), int.Parse(args[3])), turns);
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{args[0]}");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddSignalR();
builder.Services.AddSingleton(settings);
var app = builder.Build();
app.MapHub<SignalingHub>("/hybridVideoWebRtcSignalingHub");
var hub = app.Services.GetRequiredService<IHubContext<SignalingHub>>();
app.MapGet("/clients", () => SignalingHub.Peers.Values);
app.MapPost("/hangup/{line}", (short line) =>
{
    foreach (var peer in SignalingHub.Peers.Values) lock (peer) peer.Started.Remove(line);
    return hub.Clients.All.SendAsync("HangUp", line);
});
app.MapPost("/ndi/{line}/{on}", (short line, bool on) => hub.Clients.All.SendAsync("SetNdiStream", line, SignalingHub.Ndi[line] = on));
app.MapPost("/blocked/{line}", (short line) => hub.Clients.All.SendAsync("VideoRxStreamBlocked", line));
app.MapPost("/opened/{line}", (short line) => hub.Clients.All.SendAsync("VideoRxStreamOpened", line));
app.Run();

record PortRange(int MinPort, int MaxPort);
record TurnServer(string Url, string Username, string Password);
record WebRtcSettings(string StunServer, PortRange RtpPortRange, TurnServer[] TurnServers);
record SessionDescription(string Type, string Sdp);
record IceCandidate(string Candidate, string SdpMid, int SdpMLineIndex, string UsernameFragment);

class Peer
{
    public string Name { get; set; }
    public string Device { get; set; }
    public int Studio { get; set; }
    public short[] Lines { get; set; } = [];
    public HashSet<short> Started { get; } = [];
}

class SignalingHub(WebRtcSettings settings) : Hub
{
    public static readonly ConcurrentDictionary<string, Peer> Peers = new();
    public static readonly ConcurrentDictionary<short, bool> Ndi = new();
    Peer Me => Peers.GetOrAdd(Context.ConnectionId, _ => new Peer());

    public override Task OnDisconnectedAsync(Exception exception)
    {
        Peers.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }

    public void SetClientName(string name) => Me.Name = name;

    public async Task UpdateLines(short[] lines, string deviceName, int studio)
    {
        var me = Me;
        short[] start, drop;
        lock (me)
        {
            (me.Lines, me.Device, me.Studio) = (lines, deviceName, studio);
            drop = me.Started.Where(line => !lines.Contains(line)).ToArray();
            me.Started.ExceptWith(drop);
            start = lines.Where(me.Started.Add).ToArray();
        }
        foreach (var line in drop) await Clients.Caller.SendAsync("HangUp", line);
        await Clients.Caller.SendAsync("SetWebRtcSettings", settings);
        foreach (var line in start) await Clients.Caller.SendAsync("Start", line);
        foreach (var line in lines.Where(Ndi.ContainsKey)) await Clients.Caller.SendAsync("SetNdiStream", line, Ndi[line]);
    }

    public Task ReserveVideoStream(short line) => Clients.Caller.SendAsync("VideoRxStreamReserved", line);

    public Task FreeVideoStream(short line) => Clients.Caller.SendAsync("VideoRxStreamOpened", line);

    // The answer takes the offer's media lines with this side's ICE credentials and DTLS role.
    public async Task Description(short line, SessionDescription offer)
    {
        if (offer.Type != "offer") return;
        string ufrag = Guid.NewGuid().ToString("N")[..8], pwd = Guid.NewGuid().ToString("N");
        var sdp = offer.Sdp.Split('\n').Select(l => l.TrimEnd('\r')).Select(l =>
            l.StartsWith("a=ice-ufrag:") ? "a=ice-ufrag:" + ufrag :
            l.StartsWith("a=ice-pwd:") ? "a=ice-pwd:" + pwd :
            l.StartsWith("a=setup:") ? "a=setup:active" : l);
        string mid = offer.Sdp.Split('\n').FirstOrDefault(l => l.StartsWith("a=mid:"))?[6..].Trim() ?? "0";
        await Clients.Caller.SendAsync("Description", line, new SessionDescription("answer", string.Join("\r\n", sdp)));
        await Clients.Caller.SendAsync("IceCandidate", line, new IceCandidate(
            $"candidate:1 1 udp 2130706431 127.0.0.1 {settings.RtpPortRange.MinPort} typ host", mid, 0, ufrag));
    }

    public void IceCandidate(short line, IceCandidate candidate) { }
}
