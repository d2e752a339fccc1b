/*
 * Scales items held by resized players and puts them back to their own scale when the holder
 * returns to normal size. UpdateItem runs for each item on every frame it is handed, scaling it
 * and recording it in a shared set. Tick walks that set, and Restore resets any entry that is
 * destroyed or whose holder is back at 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UFOSize;

internal static class HeldItems
{
    private static readonly HashSet<GrabbableObject> Scaled = new HashSet<GrabbableObject>();

    /// <summary>
    /// Buffers items to restore so the set is not modified while Tick enumerates it.
    /// </summary>
    private static readonly List<GrabbableObject> ToRestore = new List<GrabbableObject>();

    internal static IEnumerable<GrabbableObject> ScaledItems => Scaled;

    private static float HolderSize(GrabbableObject item)
    {
        // A holder size of 1 means no scaling: the option is off, the item has no hand to follow,
        // or nobody holds it.
        if (!Plugin.ScaleHeldItems.Value || item.parentObject == null || item.playerHeldBy == null)
        {
            return 1f;
        }
        return SizeController.SizeOf(item.playerHeldBy);
    }

    internal static void UpdateItem(GrabbableObject item)
    {
        float size = HolderSize(item);
        if (Mathf.Abs(size - 1f) < 0.001f)
        {
            Restore(item);
            return;
        }
        Scaled.Add(item);
        // An item parented under the holder already inherits the player's scale, so it only gets
        // its original scale. A detached item is multiplied, so at size 0.5 it renders at half its
        // original scale.
        bool inHolder = item.transform.IsChildOf(item.playerHeldBy.transform);
        item.transform.localScale = inHolder ? item.originalScale : item.originalScale * size;
        Transform hand = item.parentObject;
        item.transform.position = hand.position + hand.rotation * (item.itemProperties.positionOffset * size);
    }

    internal static void Tick()
    {
        if (Scaled.Count == 0)
        {
            return;
        }
        foreach (GrabbableObject item in Scaled)
        {
            if (item == null || Mathf.Abs(HolderSize(item) - 1f) < 0.001f)
            {
                ToRestore.Add(item);
            }
        }
        foreach (GrabbableObject item in ToRestore)
        {
            Restore(item);
        }
        ToRestore.Clear();
    }

    private static void Restore(GrabbableObject item)
    {
        // Remove returning false skips items that were never scaled. The null check covers
        // destroyed objects that are still left in the set.
        if (Scaled.Remove(item) && item != null)
        {
            item.transform.localScale = item.originalScale;
        }
    }

    /// <summary>
    /// Sets both scales together, so a later Restore returns the item to this new scale.
    /// </summary>
    internal static void FixOriginalScale(GrabbableObject item, Vector3 scale)
    {
        item.originalScale = scale;
        item.transform.localScale = scale;
    }
}
