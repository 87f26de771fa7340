// Stand-in for the simulation engine the renderer joins: it serves a map folder and speaks the
// protocol the renderer's connectors speak (control REP, data-in PUB, data-out SUB), with the
// renderer's own message classes. It prints each request and what arrives on data out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Dahomey.Cbor;
using NetMQ;
using NetMQ.Sockets;

public class Engine : IDisposable
{
    public int ControlPort = 7502;
    public int DataInPort = 7503;
    public int DataOutPort = 7504;
    public string Key;
    public int Capacity = int.MaxValue;

    // Control requests as they arrive (topic, payload) and what arrives on data out (topic, frame).
    public readonly ConcurrentQueue<(string Topic, byte[] Payload)> Requests = new();
    public readonly ConcurrentQueue<(string Topic, SessionFrame Frame)> DataOut = new();
    public Action<string> Log = Console.WriteLine;

    private readonly string mapFolder;
    private readonly HashSet<string> joined = new();
    private readonly SortedDictionary<string, bool> frozenFrames = new();
    private readonly object publishLock = new();
    private PublisherSocket dataIn;
    private readonly List<Thread> threads = new();
    private volatile bool running;
    private uint sessionId;

    public Engine(string mapFolder)
    {
        this.mapFolder = Path.GetFullPath(mapFolder);
    }

    public void Start()
    {
        running = true;
        dataIn = new PublisherSocket();
        dataIn.Bind($"tcp://*:{DataInPort}");
        var control = new ResponseSocket();
        control.Bind($"tcp://*:{ControlPort}");
        var dataOut = new SubscriberSocket();
        dataOut.Bind($"tcp://*:{DataOutPort}");
        dataOut.SubscribeToAnyTopic();
        threads.Add(new Thread(() => Serve(control)) { IsBackground = true });
        threads.Add(new Thread(() => Listen(dataOut)) { IsBackground = true });
        threads.ForEach(t => t.Start());
        Log($"engine: serving map '{Path.GetFileName(mapFolder)}' (control {ControlPort}, data in {DataInPort}, data out {DataOutPort})");
    }

    private void Serve(ResponseSocket control)
    {
        using (control)
            while (running)
            {
                if (!control.TryReceiveFrameString(TimeSpan.FromMilliseconds(100), out string topic)) continue;
                byte[] payload = control.ReceiveFrameBytes();
                Requests.Enqueue((topic, payload));
                Log($"engine: request {topic}");
                var (replyTopic, reply) = Answer(topic, payload);
                control.SendMoreFrame(replyTopic).SendFrame(reply);
            }
    }

    private (string, byte[]) Answer(string topic, byte[] payload)
    {
        switch (topic)
        {
            case "network:/join":
                var join = Cbor.Deserialize<NetworkJoin>(payload);
                if (Key != null && join.Key != Key)
                    return ("network:/unauthenticated", new EmptyMessage().Serialize());
                if (joined.Count >= Capacity)
                    return ("network:/full", new EmptyMessage().Serialize());
                string id = join.Id ?? $"renderer_{joined.Count}";
                joined.Add(id);
                return ("network:/joined", new NetworkJoined
                {
                    Id = id,
                    Endpoints = new List<NetworkEndpoint>
                    {
                        new NetworkEndpoint { Type = "data_in", Protocol = "tcp", Hostname = null, Port = DataInPort },
                        new NetworkEndpoint { Type = "data_out", Protocol = "tcp", Hostname = null, Port = DataOutPort },
                    }
                }.Serialize());
            case "context:/get":
                using (var zip = new MemoryStream())
                {
                    ZipFile.CreateFromDirectory(mapFolder, zip);
                    return ("context:/set", new ContextResponse { Name = Path.GetFileName(mapFolder), Data = zip.ToArray() }.Serialize());
                }
            case "network:/ready":
                return ("network:/ready", new EmptyMessage().Serialize());
            case "network:/ping":
                return ("network:/pong", payload);
            case "network:/leave":
                joined.Remove(Cbor.Deserialize<NetworkLeave>(payload).Id ?? "");
                return ("network:/left", new EmptyMessage().Serialize());
            case "frame:/freeze":
                var freeze = Cbor.Deserialize<FrameFreezeRequestMessage>(payload);
                string layer;
                lock (frozenFrames)
                {
                    frozenFrames[freeze.Key] = freeze.Frozen;
                    layer = "frozen_frames:\n" + string.Concat(frozenFrames.Select(f => $"  {f.Key}:\n    frozen: {f.Value.ToString().ToLower()}\n"));
                }
                PublishUpdate("frozen_frames", layer);
                return ("frame:/frozen", payload);
            default:
                return ("network:/error", new StringMessage { Value = $"Unknown request '{topic}'" }.Serialize());
        }
    }

    private void Listen(SubscriberSocket dataOut)
    {
        using (dataOut)
            while (running)
            {
                if (!dataOut.TryReceiveFrameString(TimeSpan.FromMilliseconds(100), out string topic)) continue;
                var frame = Cbor.Deserialize<SessionFrame>(dataOut.ReceiveFrameBytes());
                DataOut.Enqueue((topic, frame));
                Log($"engine: data out {topic} (session {frame.SessionId}, {frame.Payload.Length} bytes)");
            }
    }

    private void Publish(string key, uint session, MapLayer layer)
    {
        var frame = new SessionFrame
        {
            SessionId = session,
            Payload = layer?.Serialize() ?? new byte[0],
            Timestamp = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds
        };
        lock (publishLock) dataIn.SendMoreFrame($"layer:/{key}").SendFrame(frame.Serialize());
    }

    // Publishes layers as a new session: its fragments, then 'complete'. Returns the session's id.
    public uint PublishSession(params (string Name, string Content)[] layers)
    {
        uint id = Interlocked.Increment(ref sessionId);
        foreach (var (name, content) in layers)
            Publish("session_updates", id, new MapLayer { Name = name, Content = content });
        Publish("complete", id, null);
        Log($"engine: published session {id} ({string.Join(", ", layers.Select(l => l.Name))})");
        return id;
    }

    // Publishes a layer as a permanent update, applied outside of any session.
    public void PublishUpdate(string name, string content)
    {
        Publish("updates", sessionId, new MapLayer { Name = name, Content = content });
        Log($"engine: published update {name}");
    }

    public void Dispose()
    {
        running = false;
        threads.ForEach(t => t.Join());
        lock (publishLock) dataIn?.Dispose();
    }
}
