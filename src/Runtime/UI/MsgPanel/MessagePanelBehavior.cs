/*
 * Queues message requests and shows them one at a time. Update takes a request only when no
 * display is running, and its coroutine clears the panel, fills in the text and keystroke icons,
 * fades in, waits, fades out and clears again. The active flag keeps displays from overlapping.
 * The fade flag lets a running fade stop when a fade the other way begins. Start must run first to
 * fetch the canvas group and prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessagePanelBehavior : MonoBehaviour
{
    /// <summary>
    /// Alpha changes by deltaTime / 0.5 each frame, so a full fade takes about half a second, or
    /// about 0.033 per frame at 60 fps.
    /// </summary>
    private readonly float fadeDuration = .5f;
    private readonly Queue<MessagePanelRequest> requests = new();

    public Text preText;
    public Transform keystrokesPanel;
    public Text postText;
    public GameObject container;
    private CanvasGroup canvasGroup;
    private bool active;
    private bool fade;
    private GameObject keystrokePrefab;

    // Start is called before the first frame update
    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        keystrokePrefab = Resources.Load("UI/Keystroke") as GameObject;
        UIClass.messagePanel = gameObject;
        container.SetActive(false);
    }

    private IEnumerator FadeIn()
    {
        fade = true;

        while (canvasGroup.alpha < 1)
        {
            // FadeOut sets fade to false, which ends a fade-in that is still running.
            if (!fade)
            {
                yield break;
            }

            // Below 0.2 alpha the container toggles on and off each frame, so it flickers while
            // faint.
            if (canvasGroup.alpha < 0.2f)
            {
                container.SetActive(!container.activeSelf);
            }
            else
            {
                container.SetActive(true);
            }

            canvasGroup.alpha += Time.deltaTime / fadeDuration;
            yield return null;
        }
    }

    private IEnumerator FadeOut()
    {
        fade = false;

        while (canvasGroup.alpha > 0)
        {
            if (fade)
            {
                yield break;
            }

            canvasGroup.alpha -= Time.deltaTime / fadeDuration;
            yield return null;
        }
    }

    private void Setup(MessagePanelRequest request)
    {
        preText.text = request.PreMessage;

        foreach (var key in request.Keystrokes)
        {
            var keystroke = Instantiate(keystrokePrefab, keystrokesPanel);
            keystroke.GetComponent<KeystrokeIconBehavior>().keyCode = key;
        }

        postText.text = request.PostMessage;

        container.SetActive(true);
    }

    private void Cleanup()
    {
        preText.text = "";
        // Destroy takes effect at the end of the frame, and ShowAsync yields one frame after
        // Cleanup before adding new icons.
        foreach (Transform child in keystrokesPanel.transform)
        {
            Destroy(child.gameObject);
        }

        postText.text = "";

        container.SetActive(false);
    }

    private IEnumerator HideAsync()
    {
        yield return FadeOut();
        Cleanup();

        yield return null;
    }

    private IEnumerator ShowAsync(MessagePanelRequest request)
    {
        Cleanup();
        yield return null;

        Setup(request);
        yield return null;

        yield return FadeIn();

        yield return new WaitForSeconds(request.Duration);

        yield return FadeOut();
        Cleanup();

        yield return null;
        // Update starts the next queued request only after this is cleared, which happens once
        // fade-out and cleanup have finished.
        active = false;
    }

    private void ShowMessage(MessagePanelRequest request)
    {
        requests.Enqueue(request);
    }

    // Update is called once per frame
    private void Update()
    {
        // Returns while a display is running or the queue is empty.
        if (active || requests.Count <= 0)
        {
            return;
        }

        if (requests.Count > 0)
        {
            active = true;

            var request = requests.Dequeue();
            StartCoroutine(ShowAsync(request));
        }
    }
}
