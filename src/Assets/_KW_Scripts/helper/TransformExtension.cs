/*
 * Pose-capture and frame-by-frame easing helpers for Unity transforms. ToTransformData snapshots a
 * transform's world pose, local pose and parent. The Animate overloads turn a TransformData, a
 * target Transform or a uniform scale into one position, rotation and scale vector, then hand off
 * to the world-space iterator. AnimateLocal runs the same loop in parent space. Each iterator is
 * meant to be advanced one step per frame, for example by StartCoroutine, and ends by snapping to
 * the target and then calling after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtension
{
    /// <summary>
    /// Position, rotation and scale are structs, so their values are captured as of this call;
    /// parent is stored as the Transform reference itself.
    /// </summary>
    public static TransformData ToTransformData(this Transform tf)
    {
        return new TransformData
        {
            position = tf.position,
            localPosition = tf.localPosition,
            rotation = tf.rotation,
            localRotation = tf.localRotation,
            localScale = tf.localScale,
            parent = tf.parent
        };
    }
    /// <summary>
    /// Animate a transform towards a target pose, using lerp.
    /// The target pose is passed as transform data.
    /// </summary>
    public static IEnumerator Animate(
        this Transform tf,
        TransformData targetPose,
        float targetScale = 1f, float speed = -1f, float tolerance = -1f,
        Transform newParent = null, Action after = null
    )
    {
        // Only the world position and rotation of the TransformData are used; its local fields and
        // localScale are ignored, and scale comes from targetScale instead.
        Vector3 targetPosition = targetPose.position;
        Quaternion targetRotation = targetPose.rotation;
        return Animate(
            tf, targetPosition, targetRotation,
            targetScale, speed, tolerance, newParent, after
        );
    }

    /// <summary>
    /// Animate a transform towards a target pose, using lerp.
    /// The target pose is passed as a transform.
    /// </summary>
    public static IEnumerator Animate(
        this Transform tf, Transform targetPose,
        float targetScale = 1f, float speed = -1f, float tolerance = -1f,
        Transform newParent = null, Action after = null
    )
    {
        // This overload is not an iterator, so the target's world pose is read once, when Animate
        // is called; later motion of targetPose is not followed.
        Vector3 targetPosition;
        Quaternion targetRotation;
        targetPose.GetPositionAndRotation(out targetPosition, out targetRotation);
        return Animate(
            tf, targetPosition, targetRotation,
            targetScale, speed, tolerance, newParent, after
        );
    }

    /// <summary>
    /// Animate a transform towards a target pose, using lerp.
    /// Both the target position and trotation can be passed as parameter.
    /// </summary>
    public static IEnumerator Animate(
        this Transform tf, Vector3 targetPosition, Quaternion targetRotation,
        float targetScale = 1f, float speed = -1f, float tolerance = -1f,
        Transform newParent = null, Action after = null
    )
    {
        // A scalar becomes a uniform scale, so the default of 1 animates localScale to (1, 1, 1).
        var scaleVec = Vector3.one * targetScale;
        return Animate(
            tf, targetPosition, targetRotation,
            scaleVec, speed, tolerance, newParent, after
        );
    }
    
    // Parent will only be set if the newParent is provided!
    public static IEnumerator Animate(
        this Transform tf, Vector3 targetPosition, Quaternion targetRotation,
        Vector3 targetScale, float speed = -1f, float tolerance = -1f,
        Transform newParent = null, Action after = null
    )
    {
        // Negative values select the defaults of 1.5 and 0.001, so -1 means "use default" while 0
        // is kept as given.
        speed = speed < 0 ? 1.5f : speed;
        tolerance = tolerance < 0 ? 0.001f : tolerance;

        // Because this method is an iterator, reparenting happens on the first step, not at the
        // call; SetParent with one argument keeps the world pose, so the world-space target below
        // is unaffected.
        if (newParent != null && tf.parent != newParent)
        {
            tf.SetParent(newParent);
        }

        float dist = (tf.position - targetPosition).magnitude;
        float distScale = (tf.localScale - targetScale).magnitude;
        // The same tolerance is applied to distance in world units, to the scale difference and to
        // the angle in degrees.
        float distAngle = Quaternion.Angle(tf.rotation, targetRotation);
        while (Mathf.Abs(dist) > tolerance || Mathf.Abs(distScale) > tolerance || Mathf.Abs(distAngle) > tolerance)
        {
            // Each frame closes a fraction deltaTime * speed of the remaining gap, which gives an
            // ease-out. At 60 fps with speed 1.5 that fraction is about 0.025, or 2.5% per frame.
            // Lerp clamps the fraction to 1, so a long frame jumps straight to the target.
            tf.SetPositionAndRotation(
                Vector3.Lerp(
                    tf.position,
                    targetPosition,
                    Time.deltaTime * speed
                ),
                Quaternion.Lerp(
                    tf.rotation,
                    targetRotation,
                    Time.deltaTime * speed
                )
            );
            tf.localScale = Vector3.Lerp(
                tf.localScale,
                targetScale,
                Time.deltaTime * speed
            );

            // Yielding null waits one frame; the gaps are then measured again, so changes made by
            // other code in between are taken into account.
            yield return null;

            dist = (tf.position - targetPosition).magnitude;
            distScale = (tf.localScale - targetScale).magnitude;
            distAngle = Quaternion.Angle(tf.rotation, targetRotation);
        }

        // The lerp only approaches the target, so the exact pose is set here before after runs.
        tf.SetPositionAndRotation(targetPosition, targetRotation);
        tf.localScale = targetScale;
        after?.Invoke();
    }

    public static IEnumerator AnimateLocal(
        this Transform tf, Vector3 targetPosition, Quaternion targetRotation,
        Vector3 targetScale, float speed = -1f, float tolerance = -1f,
        Transform newParent = null, Action after = null
    )
    {
        speed = speed < 0 ? 1.5f : speed;
        tolerance = tolerance < 0 ? 0.001f : tolerance;

        // The parent is set before anything is measured because targetPosition and targetRotation
        // are read as local values relative to the new parent.
        if (newParent != null && tf.parent != newParent)
        {
            tf.SetParent(newParent);
        }

        float dist = (tf.localPosition - targetPosition).magnitude;
        float distScale = (tf.localScale - targetScale).magnitude;
        float distAngle = Quaternion.Angle(tf.localRotation, targetRotation);
        while (Mathf.Abs(dist) > tolerance || Mathf.Abs(distScale) > tolerance || Mathf.Abs(distAngle) > tolerance)
        {
            // This uses the same easing as Animate, but on localPosition and localRotation, so the
            // pose follows the parent if the parent moves during the animation.
            tf.SetLocalPositionAndRotation(
                Vector3.Lerp(
                    tf.localPosition,
                    targetPosition,
                    Time.deltaTime * speed
                ),
                Quaternion.Lerp(
                    tf.localRotation,
                    targetRotation,
                    Time.deltaTime * speed
                )
            );
            tf.localScale = Vector3.Lerp(
                tf.localScale,
                targetScale,
                Time.deltaTime * speed
            );

            yield return null;

            dist = (tf.localPosition - targetPosition).magnitude;
            distScale = (tf.localScale - targetScale).magnitude;
            distAngle = Quaternion.Angle(tf.localRotation, targetRotation);
        }

        tf.SetLocalPositionAndRotation(targetPosition, targetRotation);
        tf.localScale = targetScale;
        after?.Invoke();
    }
}
