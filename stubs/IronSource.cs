// Stand-in for the IronSource ad SDK (an ad service, not its code): a plain SDK that lets the
// game's ad code run. init reports a rewarded video available; a shown rewarded video raises
// opened, started, ended, rewarded (with its placement) and closed; a shown interstitial raises
// closed; the other calls log themselves. The host can make videos unavailable.
using System;
using UnityEngine;

public class IronSource
{
    public static IronSource Agent { get; set; } = new IronSource();

    bool videoReady = true;

    // Host call: makes rewarded videos available or not, and tells the game.
    public void SetRewardedVideoAvailable(bool available)
    {
        videoReady = available;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
    }

    public void setUserId(string id) => Debug.Log("IronSource setUserId " + id);
    public void loadInterstitial() => Debug.Log("IronSource loadInterstitial");
    public void onApplicationPause(bool paused) => Debug.Log("IronSource onApplicationPause " + paused);
    public void setConsent(bool consent) => Debug.Log("IronSource setConsent " + consent);

    public void init(string appKey, params string[] adUnits)
    {
        Debug.Log("IronSource init " + string.Join(",", adUnits));
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent?.Invoke(videoReady);
    }

    public void showInterstitial()
    {
        Debug.Log("IronSource showInterstitial");
        IronSourceEvents.onInterstitialAdClosedEvent?.Invoke();
    }

    public void showRewardedVideo(string placementName)
    {
        Debug.Log("IronSource showRewardedVideo " + placementName);
        if (!videoReady)
        {
            IronSourceEvents.onRewardedVideoAdShowFailedEvent?.Invoke(new IronSourceError("no video available"));
            return;
        }
        IronSourceEvents.onRewardedVideoAdOpenedEvent?.Invoke();
        IronSourceEvents.onRewardedVideoAdStartedEvent?.Invoke();
        IronSourceEvents.onRewardedVideoAdEndedEvent?.Invoke();
        IronSourceEvents.onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placementName));
        IronSourceEvents.onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedVideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public static class IronSourceEvents
{
    public static Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent;
    public static Action onRewardedVideoAdEndedEvent, onInterstitialAdClosedEvent;
    public static Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
}

public class IronSourcePlacement
{
    readonly string name;
    public IronSourcePlacement(string name) { this.name = name; }
    public string getPlacementName() => name;
}

public class IronSourceError
{
    readonly string description;
    public IronSourceError(string description) { this.description = description; }
    public string getDescription() => description;
}
