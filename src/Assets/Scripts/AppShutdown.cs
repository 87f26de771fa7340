using UnityEngine;

public class AppShutdown : MonoBehaviour
{
    static readonly string REQUEST_EXTERNAL_SHUTDOWN_MESSAGE = "===REQUESTED-EXTERNAL-SHUTDOWN===";

    void OnNetworkLeft(string _1, string _2, byte[] _ ) 
    {
        AppConsole.LogInfo("Renderer successfully unplugged from network.");
        App.status = App.AppStatus.UNPLUGGED;
    }

    void OnLeaveNetworkTimedOut()
    {
        AppConsole.LogWarning("Engine took too long to respond, renderer might " +
                              "still be plugged in. Just a heads up.");
        App.status = App.AppStatus.UNPLUGGED;
    }

    void Update(){

        // The steps:
        //  1. Notify the engine, if we have been able to talk to it, that we 
        //     are going away. If we haven't, skip this step. 
        
        // Wait a little bit so that the application can finish printing
        if (Time.timeSinceLevelLoad > 1f && App.status == App.AppStatus.SHUTTING_DOWN)
        {
            App.status = App.AppStatus.LEAVING_NETWORK;
            if (ControlOutConnector.EverHeardFrom())
            {
                AppConsole.LogInfo("Leaving renderers network...");

                var leave_msg = new NetworkLeave();
                leave_msg.Id = App.Settings.rendererID;
                ControlOutConnector.SendAsync("network", "leave", leave_msg.Serialize(), OnNetworkLeft, 
                                              timeout: 4, OnLeaveNetworkTimedOut);
            } else {
                AppConsole.LogInfo("We haven't talked to the engine yet. No need to unplug.");
                App.status = App.AppStatus.UNPLUGGED;
            }
        }

        //  2. Shut down all the connectors.
        if (Time.timeSinceLevelLoad > 2f && App.status == App.AppStatus.UNPLUGGED)
        {
            App.status = App.AppStatus.TERMINATED;
            AppConsole.LogInfo(REQUEST_EXTERNAL_SHUTDOWN_MESSAGE);
            AppConsole.LogInfo("Closing network connections...");
            ControlOutConnector.Stop();
            AppConsole.LogInfo("ControlOutConnector: Closed.");
            DataOutConnector.Stop();
            AppConsole.LogInfo("DataOutConnector: Closed.");
            DataInConnector.Stop();
            AppConsole.LogInfo("DataInConnector: Closed.");
            AppConsole.LogInfo("Network connections terminated.");

            //  3. Terminate the app. We use quit because that's what 
            //     UnityEngine recommends showing intention better. 
            AppConsole.LogInfo("The Application should now terminate.");
            Application.Quit();
        }
    }
}
