/*
 * Checks that each protocol message comes back with its fields intact after its own Serialize
 * followed by Dahomey.Cbor deserialization. It also checks that a YAML frames layer parses and
 * that an unknown field is rejected. Every CBOR check goes through RoundTrip. SessionFrame is
 * shown carrying another message's encoded bytes as its payload. YamlLoaderTests sets
 * App.Settings.map to a map with no assets before parsing and clears it afterwards.
 */
using System.Collections.Generic;
using Dahomey.Cbor;
using Xunit;

public class ProtocolTests
{
    /// <summary>
    /// Writes with the message's own Serialize and reads back with the library's generic
    /// deserializer. A field that the two sides name differently would come back at its default
    /// value.
    /// </summary>
    private static T RoundTrip<T>(T message) where T : CBORSerializable => Cbor.Deserialize<T>(message.Serialize());

    [Fact]
    public void NetworkMessagesRoundTrip()
    {
        var join = RoundTrip(new NetworkJoin { Id = "renderer_0", Role = NetworkUser.RENDERER, Key = "k", Location = "host" });
        Assert.Equal(("renderer_0", NetworkUser.RENDERER, "k", "host"), (join.Id, join.Role, join.Key, join.Location));

        var joined = RoundTrip(new NetworkJoined
        {
            Id = "renderer_1",
            Endpoints = new List<NetworkEndpoint>
            {
                new NetworkEndpoint { Type = "data_in", Protocol = "tcp", Hostname = null, Port = 7503 },
                new NetworkEndpoint { Type = "data_out", Protocol = "tcp", Hostname = "engine", Port = 7504 },
            }
        });
        Assert.Equal("renderer_1", joined.Id);
        Assert.Equal(2, joined.Endpoints.Count);
        // A null Hostname comes back as null, and GetURI then uses 127.0.0.1. A hostname that is
        // set is used as given.
        Assert.Null(joined.Endpoints[0].Hostname);
        Assert.Equal("tcp://127.0.0.1:7503", joined.Endpoints[0].GetURI());
        Assert.Equal("tcp://engine:7504", joined.Endpoints[1].GetURI());

        Assert.Equal("r", RoundTrip(new ContextRequest { Id = "r" }).Id);
        var context = RoundTrip(new ContextResponse { Name = "sample", Data = new byte[] { 1, 2, 3 } });
        Assert.Equal("sample", context.Name);
        Assert.Equal(new byte[] { 1, 2, 3 }, context.Data);
        // A null Key must also come back as null, not as an empty string.
        var ready = RoundTrip(new NetworkReady { Id = "r", Role = NetworkUser.RENDERER, Key = null });
        Assert.Equal(("r", NetworkUser.RENDERER, (string)null), (ready.Id, ready.Role, ready.Key));
        Assert.Equal("r", RoundTrip(new NetworkLeave { Id = "r" }).Id);
        var freeze = RoundTrip(new FrameFreezeRequestMessage { Key = "map_0/vehicle_0", Frozen = true });
        Assert.Equal(("map_0/vehicle_0", true), (freeze.Key, freeze.Frozen));
    }

    [Fact]
    public void DataMessagesRoundTrip()
    {
        var layer = new MapLayer { Name = "frames", Content = "frames: {}" };
        // The payload is the encoded bytes of a MapLayer, decoded again below, so a nested message
        // travels as plain bytes inside the frame.
        var frame = RoundTrip(new SessionFrame { SessionId = 7, Payload = layer.Serialize(), Timestamp = 1.5 });
        // SessionId is compared as a uint (7u) and Timestamp as a double.
        Assert.Equal((7u, 1.5), (frame.SessionId, frame.Timestamp));
        var inner = Cbor.Deserialize<MapLayer>(frame.Payload);
        Assert.Equal(("frames", "frames: {}"), (inner.Name, inner.Content));

        // 9.81 has no exact binary form, but equality still holds because the same float value is
        // written and read back.
        var imu = RoundTrip(new IMUMessage { AX = 1, AY = 2, AZ = 9.81f, WX = 4, WY = 5, WZ = 6 });
        Assert.Equal(new[] { 1f, 2f, 9.81f, 4f, 5f, 6f }, new[] { imu.AX, imu.AY, imu.AZ, imu.WX, imu.WY, imu.WZ });
        Assert.Equal(0.25f, RoundTrip(new FloatMessage { Value = 0.25f }).Value);
        Assert.Equal("map_0/citizen_0", RoundTrip(new StringMessage { Value = "map_0/citizen_0" }).Value);
        // EmptyMessage has no fields to compare, so the test only checks that decoding yields an
        // object.
        Assert.NotNull(RoundTrip(new EmptyMessage()));
        var drive = RoundTrip(new DriveKeyboardActionMessage { Forward = true, Right = true });
        // The flags that were never set (Backward, Left and Reset) come back false.
        Assert.Equal((true, false, false, true, false), (drive.Forward, drive.Backward, drive.Left, drive.Right, drive.Reset));
        var collision = RoundTrip(new CollisionEvent { Key1 = "a", Key2 = "b" });
        Assert.Equal(("a", "b"), (collision.Key1, collision.Key2));
        Assert.Equal(new byte[] { 9, 8 }, RoundTrip(new ByteArrayMessage { Value = new byte[] { 9, 8 } }).Value);
    }
}

public class YamlLoaderTests
{
    [Fact]
    public void ReadsAFramesLayerAndRejectsAnUnknownField()
    {
        // The top key 'frames' maps entity keys to FrameEntity values. The snake_case key
        // relative_to lands in RelativeTo.
        var layer = YamlLoader.LoadFromString<Dictionary<string, Dictionary<string, FrameEntity>>>(
            "frames:\n  map_0/tile_0:\n    relative_to: map_0\n    unit: tiles\n    pose: {x: 1, y: 2, z: 0, roll: 0, pitch: 0, yaw: 1.5}\n");
        var frame = layer["frames"]["map_0/tile_0"];
        Assert.Equal(("map_0", "tiles", 1f, 2f, 1.5f), (frame.RelativeTo, frame.Unit, frame.Pose.X, frame.Pose.Y, frame.Pose.Yaw));

        var error = Assert.Throws<LayerDecodingException>(() =>
        {
            // ParseLayer is called with App.Settings.map set to a map that has no assets.
            App.Settings.map = new LayersOnlyMap();
            MapLoaderUtils.ParseLayer("frames", "frames:\n  map_0:\n    colour: red\n");
        });
        Assert.StartsWith("LayerDecodingException[frames]: Failed to parse layer 'frames' from YAML string.", error.Message);
        // The message names the unknown field, 'colour'.
        Assert.Contains("colour", error.Message);
        // Cleared so this map does not stay behind in the shared static.
        App.Settings.map = null;
    }

    // A map with no source, only its parsed layers.
    private class LayersOnlyMap : Map
    {
        /// <summary>
        /// Every asset and layer read returns null or false, so only the string given to ParseLayer
        /// is parsed.
        /// </summary>
        public override byte[] ReadAsset(string assetPath) => null;
        public override string ReadAssetAsString(string assetPath) => null;
        public override bool HasAsset(string assetPath) => false;
        public override byte[] ReadAsset(string key, string assetName) => null;
        public override string ReadAssetAsString(string key, string assetName) => null;
        public override bool HasAsset(string key, string assetName) => false;
        public override string LoadLayer(string layer) => null;
    }
}
