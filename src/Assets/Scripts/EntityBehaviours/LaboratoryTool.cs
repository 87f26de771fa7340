/*
 * Moves a laboratory tool between its storage and usage places with an animated coroutine, scaling
 * it as it goes. It raises hooks that subclasses override, one when the move starts and one when
 * it ends. Picking up the tool also tells the laboratory that this is the active tool.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaboratoryTool : MonoBehaviour
{
    readonly List<Coroutine> coros = new List<Coroutine>();
    public LaboratoryBehavior laboratory;

    public Transform storagePlace;
    public Transform usagePlace;

    public float storageScale = 1f;
    public float usageScale = 1f;

    public void PickUpTool()
    {
        _OnToolPickUp();

        // The new animation starts before the earlier ones are stopped, so it is not yet in coros
        // and survives the loop below; only after that loop is it tracked.
        Coroutine coro = StartCoroutine(transform.Animate(usagePlace.position, usagePlace.rotation, usageScale, after: _OnToolPickedUp));

        // Take the item and stop all previous animations
        foreach (var c in coros)
            StopCoroutine(c);

        coros.Add(coro);
    }

    public void StoreTool()
    {
        _OnToolStore();

        Coroutine coro = StartCoroutine(transform.Animate(storagePlace.position, storagePlace.rotation, storageScale, after: _OnToolStored));

        // Store the item and stop all previous animations
        foreach (var c in coros)
            StopCoroutine(c);

        coros.Add(coro);
    }

    // Events that just redirect the messages to the right receivers
    #region Event Redirector

    void _OnToolPickUp()
    {
        laboratory.SetActiveTool(this);
        OnToolPickUp();
    }

    void _OnToolStore()
    {
        OnToolStore();
    }

    void _OnToolPickedUp()
    {
        OnToolPickedUp();
    }

    void _OnToolStored()
    {
        OnToolStored();
    }

    #endregion

    #region Events

    protected virtual void OnToolPickUp() { }

    protected virtual void OnToolStore() { }

    protected virtual void OnToolPickedUp() { }

    protected virtual void OnToolStored() { }

    #endregion
}
