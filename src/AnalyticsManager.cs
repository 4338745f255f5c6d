/*
 * Sends Unity Analytics custom events for level results, skips, extra shots, rewarded adverts,
 * purchases and QR redemption. Each static sender fills a new string-keyed dictionary and passes
 * it with a fixed event name to Analytics.CustomEvent, always adding the application version under
 * "app.version". All senders except SendQRCodeData return early in the editor unless
 * _AllowEditorAnalytics is set, and log a warning instead. The only shared state is that flag, so
 * the senders can be called in any order.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using FB = Facebook.Unity.FB;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Members are sent through ToString, so renaming one changes the reported "response" value.
    /// </summary>
    public enum GameRepsonse
    {
        Success, Failed, Departed, Shutdown
    }
    /// <summary>
    /// Set to true to let events from the editor reach the analytics service; builds ignore it
    /// because Application.isEditor is false there.
    /// </summary>
    public static bool _AllowEditorAnalytics = false;    
    /// <summary>
    /// Reports one level outcome, with the chapter and level from the ChapterLevel plus the session
    /// value, score, remaining count, powerups used and continues, each under its own key.
    /// </summary>
    public static void SendChapterLevelData(ChapterLevel _chapterlevel, GameRepsonse _response, double _session, int _score, int _remaining, int _powerups, int _continues)
    {
        // Editor guard: the event is logged locally and nothing is sent.
        if (Application.isEditor && !_AllowEditorAnalytics)
        {
            Debug.LogWarning("[AnalyticsManager] SendChapterLevelData (EDITOR; not actually sent)");
            return;
        }

            string _eventName = "Levels";
            // Dictionary.Add throws on a duplicate key, so each key must be added only once per
            // event.
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("chapter", _chapterlevel.chapter);
            _eventData.Add("level", _chapterlevel.level);
            _eventData.Add("response", _response.ToString());
            _eventData.Add("session", _session);
            _eventData.Add("score", _score);
            _eventData.Add("remaining", _remaining);
            _eventData.Add("powerups", _powerups);
            _eventData.Add("continues", _continues);

            _eventData.Add("app.version", Common.GetApplicationVersion());

            // The warning after the send is logged whether or not the service accepts the event.
            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendChapterLevelData");
    }

    /// <summary>
    /// Records a skipped level with only its chapter and level.
    /// </summary>
    public static void SendSkippedData(ChapterLevel _chapterlevel)
    {
        if (Application.isEditor && !_AllowEditorAnalytics)
        {
            Debug.LogWarning("[AnalyticsManager] SendSkippedData (EDITOR; not actually sent)");
            return;
        }

            string _eventName = "Skipped";
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("chapter", _chapterlevel.chapter);
            _eventData.Add("level", _chapterlevel.level);

            _eventData.Add("app.version", Common.GetApplicationVersion());

            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendSkippedData");
    }

    /// <summary>
    /// Records extra shots for a level with only its chapter and level.
    /// </summary>
    public static void SendExtraShotsData(ChapterLevel _chapterlevel)
    {
        if (Application.isEditor && !_AllowEditorAnalytics)
        {
            Debug.LogWarning("[AnalyticsManager] SendExtraShotsData (EDITOR; not actually sent)");
            return;
        }

            string _eventName = "ExtraShots";
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("chapter", _chapterlevel.chapter);
            _eventData.Add("level", _chapterlevel.level);

            _eventData.Add("app.version", Common.GetApplicationVersion());

            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendExtraShotsData");
    }

    /// <summary>
    /// The rewarded advert type is sent as its enum name under "type".
    /// </summary>
    public static void SendAdvertVideoData(AdsManager.RewardedAdType _type)
    {
        if (Application.isEditor && !_AllowEditorAnalytics)
        {
            Debug.LogWarning("[AnalyticsManager] SendAdvertVideoData (EDITOR; not actually sent)");
            return;
        }

            string _eventName = "AdvertVideo";
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("type", _type.ToString());

            _eventData.Add("app.version", Common.GetApplicationVersion());

            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendAdvertVideoData");
    }

    /// <summary>
    /// Reports a purchase with the product name, quantity, cost, currency and the current scene
    /// from Common.GetScene.
    /// </summary>
    public static void SendPurchaseData(GlobalController.Consumables _consumable, int _quantity, float _cost, string _currency)
    {
        if (Application.isEditor && !_AllowEditorAnalytics)
        {
            Debug.LogWarning("[AnalyticsManager] SendPurchaseData (EDITOR; not actually sent)");
            return;
        }

        int _amount = PlayerManager.Instance.Gummies;
        // The product name defaults to "Gummies", so any consumable not matched below is reported
        // as gummies.
        string _product = "Gummies";

        // The checks are separate ifs, not else-ifs, but at most one can match, so the last match
        // sets the product name.
        if (_consumable == GlobalController.Consumables.Lives)
        {
            _amount = PlayerManager.Instance.Lives;
            _product = "Lives";
        }

        if (_consumable == GlobalController.Consumables.Token)
        {
            _amount = PlayerManager.Instance.Tokens;
            _product = "Tokens";
        }

        if (_consumable == GlobalController.Consumables.PowerupA)
        {
            _amount = PlayerManager.Instance.StrawberryBlasts;
            _product = "StrawberryBlasts";
        }

        if (_consumable == GlobalController.Consumables.PowerupB)
        {
            _amount = PlayerManager.Instance.StarBlast;
            _product = "StarBlast";
        }

        if (_consumable == GlobalController.Consumables.PowerupC)
        {
            _amount = PlayerManager.Instance.LineBlast;
            _product = "LineBlast";
        }

        if (_consumable == GlobalController.Consumables.PowerupD)
        {
            _amount = PlayerManager.Instance.UnicornBlast;
            _product = "UnicornBlast";
        }

        // Both starter packs are reported under their own names rather than as gummies.
        if (_consumable == GlobalController.Consumables.StarterPackA)
        {
            _amount = PlayerManager.Instance.Gummies;
            _product = "StarterPackA";
        }

        if (_consumable == GlobalController.Consumables.StarterPackB)
        {
            _amount = PlayerManager.Instance.Gummies;
            _product = "StarterPackB";
        }

            string _eventName = "Purchases";
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("product.name", _product);
            _eventData.Add("product.quantity", _quantity);
            _eventData.Add("product.cost", _cost);
            _eventData.Add("product.currency", _currency);
            _eventData.Add("scene", Common.GetScene());

            _eventData.Add("app.version", Common.GetApplicationVersion());

            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendPurchaseData");
    }

    /// <summary>
    /// Sends a "Redeem" event of type "QR" with a fixed code and the id from Common.GetUserId.
    /// </summary>
    public static void SendQRCodeData()
    {
            string _eventName = "Redeem";
            Dictionary<string, object> _eventData = new Dictionary<string, object>();
            _eventData.Add("type", "QR");
            _eventData.Add("code", "123-123");
            _eventData.Add("user.id", Common.GetUserId());

            _eventData.Add("app.version", Common.GetApplicationVersion());

            Analytics.CustomEvent(_eventName, _eventData);
            Debug.LogWarning("[AnalyticsManager] SendQRCodeData");
    }
}
