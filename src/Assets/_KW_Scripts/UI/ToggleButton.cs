/*
 * Flips a boolean each time OnChange is called, recolours the signal's Image material to onColor
 * or offColor, and raises the state event followed by the on or off event. Start seeds the state
 * from initialState and fires the events once, so listeners get the starting state before any
 * flip.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    public bool initialState;
    public GameObject signal;
    public Color32 onColor;
    public Color32 offColor;
    public UnityEvent<bool> eventToggledWithState;
    public UnityEvent eventToggledOn;
    public UnityEvent eventToggledOff;

    private Material signalMaterial;
    private bool state;

    // Start is called before the first frame update
    void Start()
    {
        state = initialState;
        // Cloning the material and assigning it back keeps colour changes on this signal from
        // reaching other Images that share the same material.
        signalMaterial = Instantiate(signal.GetComponent<Image>().material);
        signal.GetComponent<Image>().material = signalMaterial;
        UpdateSignal();
        TriggerEvent();
    }

    public void OnChange()
    {
        state = !state;
        UpdateSignal();
        TriggerEvent();
    }

    private void TriggerEvent()
    {
        eventToggledWithState.Invoke(state);
        if (state)
        {
            eventToggledOn.Invoke();
        }
        else
        {
            eventToggledOff.Invoke();
        }
    }

    private void UpdateSignal()
    {
        if (state)
        {
            signalMaterial.color = onColor;
        }
        else
        {
            signalMaterial.color = offColor;
        }
    }
}
