using UnityEngine;

public class UITutorialManager : MonoBehaviour
{
    public void TurnOn()
    {
        gameObject.SetActive(true);
    }

    public void TurnOff()
    {
        gameObject.SetActive(false);
    }

    // The tutorial is done once it is no longer shown.
    public bool IsDone()
    {
        return !gameObject.activeSelf;
    }
}
