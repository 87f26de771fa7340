/*
 * Highlights and selects scene objects on hover and click by swapping their renderer materials.
 * Each frame Update first restores the last hover highlight. It then raycasts from the mouse and,
 * for an object tagged Selectable that is not already selected, saves its materials and paints it
 * with highlightMaterial. A left click on a highlighted object makes it the selection, painted
 * with selectionMaterial. The selection is cleared by a left click on an untagged object or on
 * nothing, by a right or middle click without dragging, or by Escape, and every change is reported
 * to the onSelectionChange listeners, with null when cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class ObjectsSelection : MonoBehaviour
{
    public Material highlightMaterial;
    public Material selectionMaterial;

    /// <summary>
    /// Listeners are called in list order with the new selection's Transform, or with null when the
    /// selection is cleared.
    /// </summary>
    public List<Action<Transform>> onSelectionChange = new List<Action<Transform>>();

    /// <summary>
    /// Screen-space pixels the mouse may move between a right or middle press and its release while
    /// still counting as a click.
    /// </summary>
    private readonly float clickVSdragThreshold = 5.0f;

    private RaycastHit raycastHit;

    /// <summary>
    /// Renderer materials saved before coloring, written back through ApplyToAll.
    /// </summary>
    private List<Material[]> originalMaterialHighlights;
    private List<Material[]> originalMaterialSelections;

    private GameObject[] highlights;
    private GameObject[] selections;

    private Vector3 mousePosStart;

    private bool isActive = true;

    public void SetActive(bool active)
    {
        isActive = active;
    }

    /// <summary>
    /// Override to recolor more than the hit object, for example a whole group; the
    /// already-selected test also checks against the returned set.
    /// </summary>
    protected virtual GameObject[] GetObjectsToColor(Transform t)
    {
        return new GameObject[] { t.gameObject};
    }

    private void Apply(GameObject go, Material mat)
    {
        if (!go.TryGetComponent(out MeshRenderer mr))
        {
            return;
        }

        // Every material slot gets the same material, so a multi-material mesh turns a single
        // color.
        mr.materials = Enumerable.Repeat(mat, mr.materials.Length).ToArray();
    }


    private void ApplyToAll(GameObject[] gos, Material[] mat)
    {
        foreach (var e in from g in gos where g.TryGetComponent(out MeshRenderer _) select g.GetComponent<MeshRenderer>())
        {
            e.materials = mat;
        }
    }

    private void ApplyToAll(GameObject[] gos, List<Material[]> mats)
    {
        for (int i = 0; i < gos.Length; i++)
        {
            if (gos[i].TryGetComponent(out MeshRenderer mr))
            {
                mr.materials = mats[i];
            }
        }
    }

    /// <summary>
    /// The originals are read before Apply overwrites them, and objects without a MeshRenderer are
    /// skipped.
    /// </summary>
    private List<Material[]> ColorAll(GameObject[] gos, Material mat)
    {
        List<Material[]> mats = new List<Material[]>();
        foreach (var e in from g in gos where g.TryGetComponent(out MeshRenderer _) select g.GetComponent<MeshRenderer>())
        {
            mats.Add(e.materials);
            Apply(e.gameObject, mat);
        }

        return mats;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (highlights != null)
        {
            // Undoes last frame's hover so an object the pointer has left gets its own materials
            // back; if it is still hovered it is repainted below.
            ApplyToAll(highlights, originalMaterialHighlights);
            highlights = null;
        }

        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Transform pointed = null;

        // While the pointer is over UI, the scene raycast and mouse handling below are skipped,
        // but Escape still clears the selection.
        bool hoverUI = EventSystem.current.IsPointerOverGameObject();

        if (!hoverUI && Physics.Raycast(ray, out raycastHit))
        {
            pointed = raycastHit.transform;

            highlights = GetObjectsToColor(pointed);

            // Color changing
            if (pointed.CompareTag("Selectable"))
            {
                // Do not color if it already selected
                if (selections == null || !selections.Contains(pointed.gameObject))
                {
                    originalMaterialHighlights = ColorAll(highlights, highlightMaterial);
                }
                else
                {
                    highlights = null;
                }
            }
            else
            {
                highlights = null;
            }
        }

        if ((pointed != null) && (Input.GetMouseButtonDown(0)) && !hoverUI)
        {
            // LMB click
            // Color selection
            if (highlights != null)
            {
                // Highlighted object with tag
                if (selections != null)
                {
                    // Decolor everything else except highlight
                    ApplyToAll(selections, originalMaterialSelections);
                }

                // Same hit as pointed in this frame.
                Transform selection = raycastHit.transform;
                selections = GetObjectsToColor(selection);

                OnSelectionChange(selection);

                // Save originals
                originalMaterialSelections = originalMaterialHighlights;

                originalMaterialHighlights = ColorAll(selections, selectionMaterial);
                // Clearing highlights stops the next Update from restoring highlight materials
                // over the selection color.
                highlights = null;
            }
            else if (selections != null)
            {
                // Highlighted object has not tag
                // Decolor all

                // Decolor previos selection
                ApplyToAll(selections, originalMaterialSelections);
                selections = null;

                OnSelectionChange(null);
            }
        }
        // Decolor selection on RMB or MMB and mouse dragging
        if ((Input.GetMouseButtonDown(1)) || (Input.GetMouseButtonDown(2)))
        {
            if (hoverUI == false)
            {
                mousePosStart = Input.mousePosition;
            }
        }

        if ((Input.GetMouseButtonUp(1)) || (Input.GetMouseButtonUp(2)))
        {
            if (hoverUI == false)
            {
                // Example: a press at (100,100) and a release at (103,104) is a 5 px move and
                // clears the selection, while a release at (110,100) is a 10 px move and counts as
                // a drag.
                if (((Input.mousePosition - mousePosStart).magnitude <= clickVSdragThreshold) && (selections != null))
                {
                    // decolor
                    ApplyToAll(selections, originalMaterialSelections);
                    selections = null;
                    OnSelectionChange(null);
                }
            }
        }

        // Decolor selection on LMB and missed click
        if (Input.GetMouseButtonUp(0))
        {
            if (hoverUI == false)
            {
                if (pointed == null)
                {
                    if (selections != null)
                    {
                        ApplyToAll(selections, originalMaterialSelections);
                        selections = null;

                        OnSelectionChange(null);
                    }
                }
            }
        }

        // Decolor selection on ESC
        if (Input.GetKey(KeyCode.Escape))
        {
            if (selections != null)
            {
                ApplyToAll(selections, originalMaterialSelections);
                selections = null;

                OnSelectionChange(null);
            }
        }
    }

    protected virtual void OnSelectionChange(Transform pointed)
    {
        foreach (var action in onSelectionChange)
        {
            if (pointed != null)
            {
                action(pointed);
            }
            else
            {
                action(null);
            }
        }
    }
}
