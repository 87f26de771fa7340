/*
 * Tests the renderer from launch through joining an engine to shutdown, partly as a separate
 * process and partly in this process under the test host. The in-process tests build the launcher
 * object and start the control connector. Drive then pumps the launcher's Update until App.status
 * reaches the state each test waits for, while the engine from the base class records every
 * request topic. Checks read that topic list, App.Settings, the loaded scene and the renderer's
 * log lines. Each test relies on the base class having reset the static state and handed out fresh
 * ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Dahomey.Cbor;
using NetMQ;
using NetMQ.Sockets;
using UnityEngine;
using Xunit;

public class StartJoinShutdownTests : RendererTest
{
    // The built example as a process of its own, its output (stdout and stderr) as it comes.
    private static Process StartExample(StringBuilder output, params string[] args)
    {
        // The example runs through dotnet with example.dll from the test's own output folder,
        // followed by each given argument in order. Both streams are redirected so the handlers
        // below can gather them.
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        foreach (var arg in args) info.ArgumentList.Add(arg);
        var process = new Process { StartInfo = info };
        // Both events share one handler, which appends under a lock on the builder because the
        // events fire on reader threads. A null Data marks the end of a stream and is skipped.
        DataReceivedEventHandler collect = (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.OutputDataReceived += collect;
        process.ErrorDataReceived += collect;
        process.Start();
        // Asynchronous reading has to begin after Start, or no DataReceived events are raised.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    // The launcher of scene 'launcher' behind the token check: its AppLauncher is disabled so the loop
    // does not run its Start; the test drives its Update, as Start leaves it after the check.
    private static GameObject Launcher()
    {
        // Scenes are registered first so that the scenes the launcher moves on to can be loaded.
        Program.AddScenes();
        var launcher = new GameObject("Launcher");
        launcher.AddComponent<AppLauncher>().enabled = false;
        launcher.AddComponent<AppManager>();
        // The private static OnQuitWindowPressed is bound to Application.wantsToQuit by
        // reflection. This way Host.RequestClose in the window-close test runs the renderer's own
        // leave-and-shutdown path.
        Application.wantsToQuit += (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>),
            typeof(AppLauncher).GetMethod("OnQuitWindowPressed", BindingFlags.NonPublic | BindingFlags.Static));
        // The control connector is started here because the join request and every request after
        // it go through it.
        ControlOutConnector.Start();
        return launcher;
    }

    /// <summary>
    /// Each turn checks the condition before calling Update, so no extra Update runs once it holds.
    /// The truth test on launcher stops the calls once the object is destroyed, as it is after
    /// scene 'main' loads. The result is RunUntil's, false if the seconds run out first.
    /// </summary>
    private static bool Drive(GameObject launcher, Func<bool> until, float seconds = 10f) =>
        Host.RunUntil(() =>
        {
            if (until()) return true;
            if (launcher) launcher.SendMessage("Update");
            return false;
        }, seconds);

    /// <summary>
    /// The topics of the requests the engine has recorded, in its list order; the last one is the
    /// latest.
    /// </summary>
    private static string[] Topics(Engine engine) => engine.Requests.Select(r => r.Topic).ToArray();

    [Fact]
    public void StartsAsTheExampleWithoutATokenAndQuitsByItself()
    {
        var output = new StringBuilder();
        // The example gets an id, a key and two flags but no token. It is expected to log the
        // parsed arguments, fail the token check and exit with code 0.
        using (var example = StartExample(output, "-id", "renderer_9", "-k", "secret", "--profiler", "--tutorial"))
        {
            // On timeout the process tree is killed so it does not outlive the test. The
            // parameterless WaitForExit that follows also waits until the redirected output has
            // been read to the end, so the text checked below is complete.
            bool exited = example.WaitForExit(20000);
            if (!exited) example.Kill(true);
            example.WaitForExit();
            Assert.True(exited, "the example did not exit by itself:\n" + output);
            Assert.Equal(0, example.ExitCode);
        }
        string text = output.ToString();
        foreach (var line in new[] { "[INFO]: Arguments:", "\trenderer_id: renderer_9", "\trenderer_key: secret", "\tprofiler: True",
                                     "\ttutorial: True", "[ERROR]: Obrinex Token was not provided.",
                                     "[INFO]: We haven't talked to the engine yet. No need to unplug.",
                                     "[INFO]: DataInConnector: Closed.", "[INFO]: The Application should now terminate." })
            Assert.Contains(line, text);
        // Defaults are not logged, and the token check stops Start before any reaches App.Settings.
        Assert.DoesNotContain("engine_hostname", text);

        // A key given under two of its names is refused before the token check.
        lock (output) output.Clear();
        // The builder was cleared under the handlers' lock. Here -k and --key are two names of one
        // option, so the run is expected to stop with an argument conflict that lists all three
        // aliases.
        using (var conflict = StartExample(output, "-k", "a", "--key", "b"))
        {
            // The conflict message is awaited first, for up to 15 seconds. Exit is then given only
            // three seconds and is not asserted, and the process is killed if it is still running.
            bool refused = SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains("Argument conflict"); }, 15000);
            bool exited = conflict.WaitForExit(3000);
            if (!exited) conflict.Kill(true);
            conflict.WaitForExit();
            text = output.ToString();
            Assert.True(refused, text);
            Assert.Contains("System.ApplicationException: Argument conflict: -k/--key/--renderer-key", text);
            // Only the first value is logged, and the absence of any token message shows that the
            // token check never ran.
            Assert.Contains("\trenderer_key: a", text);
            Assert.DoesNotContain("renderer_key: b", text);
            Assert.DoesNotContain("Obrinex Token", text);
        }

        // In a browser build the page URL's arguments are the command line.
        Application.absoluteURL = "https://duckiematrix.example/renderer/?id=renderer_7&renderer_key=k%2B1&tutorial&colour=red";
        // The URL is put back in finally so that a failed assertion does not leave it set for
        // later code.
        try
        {
            Program.AddScenes();
            // Loading scene 'launcher' runs the real AppLauncher, which takes the URL's query as
            // its arguments. The percent-encoded key is expected in decoded form, and without a
            // token the app is expected to quit within eight seconds.
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("launcher");
            Assert.True(Host.RunUntil(() => Host.quit, 8));
        }
        finally
        {
            Application.absoluteURL = "";
        }
        var logs = Logs().ToArray();
        // All tab-indented argument lines are compared as one sequence, so the unknown colour
        // parameter must not appear among them.
        Assert.Equal(new[] { "[INFO]: \trenderer_id: renderer_7", "[INFO]: \trenderer_key: k+1", "[INFO]: \ttutorial: True" },
                     logs.Where(l => l.StartsWith("[INFO]: \t")));
        Assert.Contains("[ERROR]: Obrinex Token was not provided.", logs);
        Assert.Equal("exit", Host.currentScene);
    }

    [Fact]
    public void JoinsTheEngineAndLoadsSceneMainWithTheMap()
    {
        var engine = StartEngine(Path.Combine(SampleMaps, "sample"));
        App.Settings.rendererID = null;
        var launcher = Launcher();
        // A status is added only when it differs from the last one seen. The Count test makes sure
        // the first status is recorded even if it equals the enum's default, which is what
        // LastOrDefault returns for an empty list.
        var seen = new System.Collections.Generic.List<App.AppStatus>();
        Assert.True(Drive(launcher, () =>
        {
            if (seen.LastOrDefault() != App.status || seen.Count == 0) seen.Add(App.status);
            return App.status == App.AppStatus.READY;
        }, 15), string.Join("\n", Logs().ToArray()));

        // Other statuses may appear in between. After filtering and removing repeats, these five
        // must occur in exactly this order.
        var order = new[] { App.AppStatus.JOINED, App.AppStatus.CONTEXT_DOWNLOADED, App.AppStatus.CONTEXT_UNPACKED,
                            App.AppStatus.INITIALIZING, App.AppStatus.READY };
        Assert.Equal(order, seen.Where(order.Contains).Distinct());
        // Exactly three requests are expected: the join, the context download and the ready
        // notice.
        Assert.Equal(new[] { "network:/join", "context:/get", "network:/ready" }, Topics(engine));

        // Joined: the id and the data endpoints come from the engine's reply, on the engine's host.
        Assert.Equal("renderer_0", App.Settings.rendererID);
        // The endpoint ports come from the join reply, and the host is the engine hostname set by
        // StartEngine.
        Assert.Equal($"tcp://127.0.0.1:{engine.DataInPort}", App.Settings.dataIn.GetURI());
        Assert.Equal($"tcp://127.0.0.1:{engine.DataOutPort}", App.Settings.dataOut.GetURI());

        // The context, unzipped into a temporary maps folder.
        Assert.Equal("sample", App.Settings.mapName);
        Assert.StartsWith(Path.Combine(Path.GetTempPath(), "duckiematrix"), App.Settings.mapsLocation);
        // The unpacked context must hold the same file names as the folder the engine served.
        Assert.Equal(Directory.GetFiles(Path.Combine(SampleMaps, "sample")).Select(Path.GetFileName).OrderBy(f => f),
                     Directory.GetFiles(Path.Combine(App.Settings.mapsLocation, "sample")).Select(Path.GetFileName).OrderBy(f => f));

        // Data connectors started, scene 'main' loaded and its map built.
        var logs = Logs().ToArray();
        Assert.Contains($"[INFO]: Data IN Connector: connected to tcp://127.0.0.1:{engine.DataInPort}", logs);
        Assert.Contains($"[INFO]: Data OUT Connector: connected to tcp://127.0.0.1:{engine.DataOutPort}", logs);
        Assert.Equal("main", Host.currentScene);
        // Unity's bool conversion is false for a destroyed object, so this shows the launcher went
        // away with the scene change.
        Assert.False(launcher);
        var tile = GameObject.Find("/origin/map_0/tile_map/tile_1_0");
        Assert.NotNull(tile);
        // tile_1_0 is expected at x = 1.5 × 0.585 = 0.8775 and z = 0.5 × 0.585 = 0.2925, compared
        // to three decimals.
        Assert.Equal(1.5f * 0.585f, tile.transform.position.x, 3);
        Assert.Equal(0.5f * 0.585f, tile.transform.position.z, 3);

        // The engine's reply to a frame freeze (sent as CollidableElement sends it) is a known topic.
        var freeze = new FrameFreezeRequestMessage { Key = "map_0/sign_0", Frozen = true };
        // The freeze is sent without a reply callback, and the ping after it has one. Once the
        // pong has arrived, the freeze is checked among the engine's topics and no error log may
        // show from handling its reply.
        ControlOutConnector.SendAsync("frame", "freeze", freeze.Serialize());
        string pong = null;
        ControlOutConnector.SendAsync("network", "ping", new FloatMessage { Value = 1 }.Serialize(), (p, k, _) => pong = $"{p}:/{k}");
        Assert.True(SpinWait.SpinUntil(() => pong != null, 5000));
        Assert.Equal("network:/pong", pong);
        Assert.Contains("frame:/freeze", Topics(engine));
        Assert.DoesNotContain(Logs().ToArray(), l => l.StartsWith("[ERROR]"));
    }

    [Fact]
    public void AWrongKeyOrAFullNetworkIsRejected()
    {
        // With capacity 0 the engine reports the network full. The wrong key is rejected first,
        // with its own reason.
        var engine = StartEngine(Path.Combine(SampleMaps, "sample"), key: "engine-key", capacity: 0);
        App.Settings.rendererID = "renderer_1";
        App.Settings.rendererKey = "wrong-key";
        var launcher = Launcher();
        Assert.True(Drive(launcher, () => App.status == App.AppStatus.REJECTED));
        Assert.Contains("[INFO]: REJECTED: The engine reports that a key is needed.", Logs().ToArray());

        // A new start with the engine's key: the network has no room.
        App.Settings.rendererKey = "engine-key";
        // Putting the status back to LOADED lets the next Update start a new join, this time with
        // the engine's key.
        App.status = App.AppStatus.LOADED;
        Assert.True(Drive(launcher, () => App.status == App.AppStatus.REJECTED));
        Assert.Contains("[INFO]: REJECTED: The engine reports that the network is full.", Logs().ToArray());
        // Half a second more of Updates, with a condition that never holds, checks that the
        // rejection stays final: no third join and no data endpoints set.
        Drive(launcher, () => false, 0.5f);
        Assert.Equal(App.AppStatus.REJECTED, App.status);
        Assert.Equal(new[] { "network:/join", "network:/join" }, Topics(engine));
        Assert.Null(App.Settings.dataIn);
    }

    [Fact]
    public void ARequestWhoseReplyTimesOutLeavesTheNextRequestsTheirOwnReplies()
    {
        // An engine that answers the first two requests only after they timed out.
        int port = Port();
        // The thread runs in the background so it cannot keep the test process alive. It answers
        // at most three requests and stops early if none arrives within ten seconds.
        var slowEngine = new Thread(() =>
        {
            // The '@' prefix makes NetMQ bind this reply socket on the chosen port.
            using var control = new ResponseSocket($"@tcp://127.0.0.1:{port}");
            // Each request is a topic frame read here, then a payload frame that is echoed back
            // under the pong topic.
            for (int i = 0; i < 3 && control.TryReceiveFrameString(TimeSpan.FromSeconds(10), out _); i++)
            {
                byte[] payload = control.ReceiveFrameBytes();
                // A delay of 1.5 s exceeds the 1 s timeout of the first two requests, so both of
                // their replies arrive late.
                if (i < 2) Thread.Sleep(1500);
                control.SendMoreFrame("network:/pong").SendFrame(payload);
            }
        }) { IsBackground = true };
        slowEngine.Start();
        App.Settings.connectorControlOutPort = port;
        ControlOutConnector.Start();

        bool timedOut = false;
        float? pong = null;
        ControlOutConnector.SendAsync("network", "ping", new FloatMessage { Value = 1 }.Serialize(), timeout: 1, timeoutCallback: () => timedOut = true);
        ControlOutConnector.SendAsync("network", "ping", new FloatMessage { Value = 2 }.Serialize(), timeout: 1);
        // The third reply must carry 3, not the late echo of 1 or 2, so stale replies are never
        // handed to a later request. It comes after about 1.5 + 1.5 s, inside the 8 s wait.
        ControlOutConnector.SendAsync("network", "ping", new FloatMessage { Value = 3 }.Serialize(), (_, _, data) => pong = Cbor.Deserialize<FloatMessage>(data).Value);
        Assert.True(SpinWait.SpinUntil(() => pong != null, 8000), string.Join("\n", Logs().ToArray()));
        Assert.Equal((true, 3f), (timedOut, pong.Value));
        Assert.DoesNotContain(Logs().ToArray(), l => l.StartsWith("[ERROR]"));
        // Joining lets the socket thread finish before Dispose resets the connectors.
        slowEngine.Join();
    }

    [Fact]
    public void AWindowCloseLeavesTheNetworkClosesTheConnectorsAndQuits()
    {
        var engine = StartEngine(Path.Combine(SampleMaps, "sample"));
        App.Settings.rendererID = "renderer_3";
        // With the profiler on, shutdown is expected to log profiling information, which is
        // checked last.
        T2Profiler.enabled = true;
        var launcher = Launcher();
        // Either status will do: the close is requested once the map is initialized, whether or
        // not READY has been reached.
        Assert.True(Drive(launcher, () => App.status == App.AppStatus.INITIALIZED || App.status == App.AppStatus.READY, 15));

        // The close goes through the wantsToQuit hook set in Launcher. That path is expected to
        // send the leave, stop the three connectors and switch to scene 'exit'.
        Host.RequestClose();
        Assert.True(Host.RunUntil(() => Host.quit, 10), string.Join("\n", Logs().ToArray()));
        Assert.Equal("exit", Host.currentScene);
        Assert.Equal(App.AppStatus.TERMINATED, App.status);

        // The leave must be the engine's last request, and its CBOR payload carries this
        // renderer's id.
        var leave = engine.Requests.Last();
        Assert.Equal("network:/leave", leave.Topic);
        Assert.Equal("renderer_3", Cbor.Deserialize<NetworkLeave>(leave.Payload).Id);
        var logs = Logs().ToArray();
        Assert.Contains("[INFO]: Renderer successfully unplugged from network.", logs);
        foreach (var closed in new[] { "Control OUT Connector: terminated", "Data OUT Connector: terminated", "Data IN Connector: terminated" })
            Assert.Contains("[INFO]: " + closed, logs);
        Assert.Contains(logs, l => l.StartsWith("[INFO]: \nEngine Profiling Information:"));
    }
}
