// Stand-in for the IronSource ads SDK: a rewarded video completes at once (its reward arrives on the
// next frame) and rewards the placement's amount from the table below; past a placement's cap the
// show fails.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourcePlacement
{
    readonly int _amount;

    internal IronSourcePlacement(int amount) { _amount = amount; }

    public int getRewardAmount() { return _amount; }
}

public class IronSourceError
{
    readonly string _description;
    internal IronSourceError(string description) { _description = description; }
    public string getDescription() { return _description; }
}

public static class IronSourceEvents
{
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    internal static void Rewarded(IronSourcePlacement p) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(p); }
    internal static void ShowFailed(IronSourceError e) { if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(e); }

    internal static void Reset()
    {
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
    }
}

public class IronSource
{
    /// <summary>Placement: reward amount, and the number of videos allowed.</summary>
    static readonly Dictionary<string, (int amount, int cap)> _placements = new Dictionary<string, (int, int)>
    {
        { "ExtraShot", (5, 3) },
        { "ExtraLife", (1, 3) },
    };
    static readonly Dictionary<string, int> _shown = new Dictionary<string, int>();

    public static IronSource Agent { get; } = new IronSource();

    internal static void Reset() { _shown.Clear(); IronSourceEvents.Reset(); }

    public bool isRewardedVideoPlacementCapped(string placementName)
    {
        return !_placements.TryGetValue(placementName, out var p) || _shown.GetValueOrDefault(placementName) >= p.cap;
    }

    public void showRewardedVideo(string placementName)
    {
        if (isRewardedVideoPlacementCapped(placementName))
        {
            Engine.NextFrame(() => IronSourceEvents.ShowFailed(new IronSourceError("Placement " + placementName + " is capped")));
            return;
        }
        // The view is counted and the reward granted without any ad playing; the real SDK grants
        // the reward only after the user has watched the video.
        _shown[placementName] = _shown.GetValueOrDefault(placementName) + 1;
        int amount = _placements[placementName].amount;
        Debug.Log("[IronSource] Rewarded video played; " + placementName);
        Engine.NextFrame(() => IronSourceEvents.Rewarded(new IronSourcePlacement(amount)));
    }
}
