/*
 * Forwards message-panel requests by name, through SendMessage, to the GameObject stored in
 * messagePanel, calling its ShowMessage or HideAsync method. The keystroke overloads wrap one key
 * or an array of keys into a MessagePanelRequest that keeps the default Duration of 2. Until
 * messagePanel is set, every call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePanelRequest
{
    public string PreMessage { get; set; } = "";
    public KeyCode[] Keystrokes { get; set; } = new KeyCode[0];
    public string PostMessage { get; set; } = "";
    /// <summary>
    /// With the defaults, a request that sets nothing carries empty text, no keys and a Duration of
    /// 2.
    /// </summary>
    public float Duration { get; set; } = 2f;
}

public static class UIClass
{
    public static GameObject messagePanel;

    public static void ShowMessage(MessagePanelRequest request)
    {
        SendMessageToPanel("ShowMessage", request);
    }

    public static void ShowKeystrokeMessage(
        string preMessage,
        KeyCode[] keys,
        string postMessage
    )
    {
        ShowMessage(new MessagePanelRequest
        {
            PreMessage = preMessage,
            Keystrokes = keys,
            PostMessage = postMessage
        });
    }

    public static void ShowKeystrokeMessage(
        string preMessage,
        KeyCode key,
        string postMessage
    )
    {
        ShowKeystrokeMessage(preMessage, new KeyCode[] { key }, postMessage);
    }

    public static void ForceHideMessagePanel()
    {
        SendMessageToPanel("HideAsync", null);
    }

    private static void SendMessageToPanel(string method, System.Object args)
    {
        if (messagePanel == null)
        {
            return;
        }
        // The method is found by name at run time, so renaming ShowMessage or HideAsync on the
        // panel breaks this silently at compile time; with default options Unity logs an error if
        // no receiver exists.
        messagePanel.SendMessage(method, args);
    }
}

public class ValueInputFieldUI : MonoBehaviour
{
    public TMPro.TMP_InputField inputField;
    public float previousValue;
}

public class ValueSliderUI : MonoBehaviour
{
    public Slider slider;
    public Text value;
    public float previousValue;
}
