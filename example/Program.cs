// The host's part of the renderer: says what each scene holds, starts scene 'launcher' and runs
// the player loop until the application quits. Ctrl+C is the window's close button.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Application.dataPath = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location));
        AddScenes();

        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            Host.RequestClose();
        };

        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("launcher");
        Host.Run();
    }

    // What each scene holds: the behaviours the engine itself starts.
    public static void AddScenes()
    {
        Host.AddScene("launcher", () =>
        {
            var launcher = new GameObject("Launcher");
            launcher.AddComponent<AppLauncher>();
            launcher.AddComponent<AppManager>();
        });
        Host.AddScene("main", () =>
        {
            var origin = new GameObject("origin");
            var loader = new GameObject("MapLoader");
            loader.AddComponent<MapLoader>().origin = origin;
            loader.AddComponent<SessionManager>();
        });
        Host.AddScene("exit", () =>
        {
            var exit = new GameObject("Exit");
            exit.AddComponent<AppShutdown>();
            exit.AddComponent<AppManager>();
        });
    }
}
