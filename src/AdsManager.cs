/*
 * Shows rewarded video ads through the IronSource agent and reports the outcome to CommonUI. The
 * ad type's name is used as the placement. The agent's rewarded and show-failed events are handled
 * only while this component is enabled, and both handlers pass on the type remembered at show
 * time.
 */
using UnityEngine;

/// <summary>
/// Rewarded videos through IronSource; a placement is named after its RewardedAdType.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public static AdsManager Instance;

    public enum RewardedAdType { ExtraShot, ExtraLife }

    /// <summary>
    /// This holds the type from the most recent Show_Rewarded_Video call. Both callbacks report
    /// this value rather than one read from the event, so a second show before the first finishes
    /// changes what gets reported.
    /// </summary>
    RewardedAdType _showing;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void OnEnable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnShowFailed;
    }

    void OnDisable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnShowFailed;
    }

    public void Show_Rewarded_Video(RewardedAdType _type)
    {
        Debug.Log("[AdsManager] Showing rewarded video; " + _type);
        _showing = _type;
        IronSource.Agent.showRewardedVideo(_type.ToString());
    }

    public bool IsCapReached(RewardedAdType _type)
    {
        return IronSource.Agent.isRewardedVideoPlacementCapped(_type.ToString());
    }

    void OnRewarded(IronSourcePlacement _placement)
    {
        CommonUI.Instance.OnCallback_Advert_Complete(_showing, _placement);
    }

    void OnShowFailed(IronSourceError _error)
    {
        Debug.LogWarning("[AdsManager] Rewarded video failed; " + _error.getDescription());
        CommonUI.Instance.OnCallback_Advert_Failed(_showing);
    }
}
