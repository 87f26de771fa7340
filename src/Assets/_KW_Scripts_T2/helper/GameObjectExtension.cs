/*
 * Extension methods for GameObject hierarchies: combined renderer bounds, recursive layer and tag
 * assignment, ancestors, descendants or descendant components, a component check and a slash path
 * from the root. Each collector has an overload that recurses depth-first and appends to a
 * caller-supplied list, plus one that creates a new list, fills it through the first and returns
 * it. None of the collectors includes the starting object itself.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtension
{
    /// <summary>
    /// Return the maximum bounds of this game object, including children.
    /// </summary>
    public static Bounds GetMaxBounds(this GameObject g)
    {
        // Only renderers on active objects are found, since includeInactive is left false.
        var renderers = g.GetComponentsInChildren<Renderer>();
        // With no renderers, the result is a zero-size box at the object's own position.
        if (renderers.Length == 0) return new Bounds(g.transform.position, Vector3.zero);
        // Seeding from the first renderer's box keeps the world origin out of the result;
        // encapsulating that same box again in the loop leaves it unchanged.
        var b = renderers[0].bounds;
        foreach (Renderer r in renderers) {
            b.Encapsulate(r.bounds);
        }
        return b;
    }

    /// <summary>
    /// Set the layer of this object to a new value, including children.
    /// </summary>
    public static void SetLayerRecursively(this GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public static void SetTagRecursively(this GameObject obj, string newTag)
    {
        if (null == obj)
        {
            return;
        }

        // A tag that is not defined in the project makes Unity throw here, before any child is
        // visited.
        obj.tag = newTag;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetTagRecursively(child.gameObject, newTag);
        }
    }

    public static void GetAncestorsToRoot(this GameObject obj, List<GameObject> output)
    {
        if (obj == null)
        {
            return;
        }
        Transform parent = obj.transform.parent;
        if (parent == null)
        {
            return;
        }
        // Ancestors are added nearest first: for b under root/a, the list gets a, then root.
        output.Add(parent.gameObject);
        GameObjectExtension.GetAncestorsToRoot(
            parent.gameObject,
            output
        );
    }

    public static List<GameObject> GetAncestorsToRoot(this GameObject obj)
    {
        List<GameObject> res = new();
        GetAncestorsToRoot(obj, res);
        return res;
    }

    public static void GetChildrenRecursively(this GameObject obj, List<GameObject> output)
    {
        if (obj == null)
        {
            return;
        }
        foreach (Transform child in obj.transform)
        {
            if (child == null) continue;
            // Each child is added before its own descendants, giving pre-order: for children B
            // (holding C) and D, the list is B, C, D.
            output.Add(child.gameObject);
            GameObjectExtension.GetChildrenRecursively(child.gameObject, output);
        }
    }

    public static List<GameObject> GetChildrenRecursively(this GameObject obj)
    {
        List<GameObject> res = new();
        GetChildrenRecursively(obj, res);
        return res;
    }

    public static void GetChildrenWithComponentRecursively<T>(this GameObject obj, List<GameObject> output)
    {
        if (obj == null)
        {
            return;
        }
        foreach (Transform child in obj.transform)
        {
            if (child == null) continue;
            if (child.TryGetComponent(out T t))
            {
                output.Add(child.gameObject);
            }
            // Children without T are still descended into, so matches below a non-matching object
            // are found.
            GameObjectExtension.GetChildrenWithComponentRecursively<T>(child.gameObject, output);
        }
    }

    public static List<GameObject> GetChildrenWithComponentRecursively<T>(this GameObject obj)
    {
        List<GameObject> res = new();
        GetChildrenWithComponentRecursively<T>(obj, res);
        return res;
    }

    public static void GetComponentsInChildrenRecursively<T>(this GameObject obj, List<T> output)
    {
        if (obj == null)
        {
            return;
        }
        foreach (Transform child in obj.transform)
        {
            if (child == null) continue;
            // Only the first T on each object is taken, unlike Unity's GetComponentsInChildren,
            // which returns all matches and includes the starting object.
            if (child.TryGetComponent(out T t))
            {
                output.Add(t);
            }
            GameObjectExtension.GetComponentsInChildrenRecursively(child.gameObject, output);
        }
    }

    public static List<T> GetComponentsInChildrenRecursively<T>(this GameObject obj)
    {
        List<T> res = new();
        GetComponentsInChildrenRecursively(obj, res);
        return res;
    }

    public static bool HasComponent<T>(this GameObject obj)
    {
        obj.TryGetComponent<T>(out var component);
        // TryGetComponent leaves the out value null when no T exists, so this check gives the
        // answer.
        return component != null;
    }

    public static string GetPath(this GameObject obj)
    {
        // Names are prepended while climbing, so b under root/a yields "/root/a/b".
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }
}
