/*
 * Exercises the gummy, lives, powerup and starter-pack shops, the reward prompt and the settings
 * through CommonUI, with purchases going through IAP buttons whose outcome follows
 * StandInStore.paid: unpaid purchases fail and paid ones grant. Gummies are moved with SetGummies,
 * which adds the difference needed to reach an exact count, and each granted purchase is checked
 * through the last Purchases event in Analytics.events. Balances and flags that must persist are
 * checked again after Restart or in the PLAYER_DATA save string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Xunit;
using C = GlobalController.Consumables;

public class ShopTests : GameTest
{
    static CommonUI UI { get { return CommonUI.Instance; } }
    static PlayerManager Player { get { return PlayerManager.Instance; } }

    /// <summary>
    /// Adds n minus the current balance, so from 25 gummies SetGummies(60) adds 35.
    /// </summary>
    static void SetGummies(int n) { Player.IncreaseUserConsumables(C.Gummies, n - Player.Gummies); }

    /// <summary>
    /// Store buttons are found by product id under the shop container.
    /// </summary>
    static IAPButton Shop(string id) { return Find<IAPButton>("CommonUI/_shopContainer/" + id); }

    static IDictionary<string, object> LastPurchase() { return Analytics.events.Last(e => e.Key == "Purchases").Value; }

    [Fact]
    public void LivesShopRefillsForGummiesAndOffersTheAdvertAfterEnoughLosses()
    {
        Load("Bedroom");
        GameObject advert = UI._livesAdvertContainer.transform.GetChild(0).gameObject;
        UI.ShowLivesPrompt();
        Assert.True(UI._livesContainer.activeSelf);
        // A refill costs 50; with all five lives it is refused with a Maxed prompt.
        Assert.Equal("50", UI._livesCost.text);
        UI.OnCallback_Lives_Purchase();
        Assert.Equal("Maxed", UI._basicTitle.text);

        LivesManager.Instance.LoseLife();
        LivesManager.Instance.LoseLife();
        // Two lives down but no gummies: the purchase opens the gummy shop and closes the lives
        // window.
        UI.OnCallback_Lives_Purchase();
        Engine.Run(0.5f);
        Assert.True(UI._shopContainer.activeSelf);
        Assert.False(UI._livesContainer.activeSelf);

        UI.ShowLivesPrompt();
        Engine.Run(2f);
        Assert.True(UI._livesContainer.activeSelf);
        // Two losses are not enough for the advert; the third loss brings it.
        Assert.False(advert.activeSelf);

        LivesManager.Instance.LoseLife();
        UI.OnCallback_Lives_Close();
        UI.ShowLivesPrompt();
        Engine.Run(2f);
        Assert.True(advert.activeSelf);
        // The advert closes the window and returns one life, 2 to 3, with one penalty fewer.
        UI.OnCallback_Lives_WatchAdvert();
        Engine.Run(0.2f);
        Assert.False(UI._livesContainer.activeSelf);
        Assert.Equal(3, Player.Lives);
        Assert.Equal(5 - Player._PlayerSaveData.livePenalties.Count, Player.Lives);

        for (int i = 0; i < 2; i++)
        {
            UI.OnCallback_Lives_WatchAdvert();
            Engine.Step();
        }
        while (Player._PlayerSaveData.livePenalties.Count < 3) LivesManager.Instance.LoseLife();
        UI.ShowLivesPrompt();
        Engine.Run(2f);
        Assert.False(advert.activeSelf);

        SetGummies(60);
        // With 60 gummies the refill restores all five lives, clears every penalty and leaves 10.
        UI.OnCallback_Lives_Purchase();
        Assert.Equal(5, Player.Lives);
        Assert.Empty(Player._PlayerSaveData.livePenalties);
        Assert.Equal(10, Player.Gummies);
        Assert.Equal("Lives", LastPurchase()["product.name"]);
    }

    [Fact]
    public void GummyShopGrantsOnlyPaidPurchasesAndShowsFailures()
    {
        Load("Bedroom");
        UI.ShowShopPrompt();
        // Amounts show thousands separators.
        Assert.Equal(new[] { "10", "50", "100", "500", "1,000", "2,500" }, UI._shopQuantities.Select(t => t.text));

        // While the store does not pay, a purchase shows the failure prompt, keeps the shop open,
        // and grants and logs nothing.
        Shop("gummies_b").PurchaseProduct();
        Engine.Step();
        Assert.True(UI._PurchaseFailedPrompt.activeSelf);
        Assert.True(UI._shopContainer.activeSelf);
        Assert.Equal(0, Player.Gummies);
        Assert.DoesNotContain(Analytics.events, e => e.Key == "Purchases");
        UI.OnCallback_PurchaseFailed_Close();
        Assert.False(UI._PurchaseFailedPrompt.activeSelf);

        StandInStore.paid = true;
        // A paid gummies_a grants 10 and closes the shop without unlimited lives.
        Shop("gummies_a").PurchaseProduct();
        Engine.Step();
        Assert.Equal(10, Player.Gummies);
        Assert.False(LivesManager.Instance.HasUnlimtiedLives());
        Assert.False(UI._shopContainer.activeSelf);

        UI.ShowShopPrompt();
        // A paid gummies_c adds 100, 10 to 110, and also turns on unlimited lives; its event
        // records quantity 100 at 6.99.
        Shop("gummies_c").PurchaseProduct();
        Engine.Step();
        Assert.Equal(110, Player.Gummies);
        Assert.True(LivesManager.Instance.HasUnlimtiedLives());
        Assert.False(UI._shopContainer.activeSelf);
        IDictionary<string, object> purchase = LastPurchase();
        Assert.Equal("Gummies", purchase["product.name"]);
        Assert.Equal(100, purchase["product.quantity"]);
        Assert.Equal(6.99f, (float)purchase["product.cost"]);
        // The consumer bar shows the new balance within 1.5 s.
        Engine.Run(1.5f);
        Assert.Equal("110", UI._consumerGummies.text);
    }

    [Fact]
    public void IAPManagerStartsTheStoreAndBuysOnlyKnownAmounts()
    {
        Assert.Contains("OnInitialized: PASS", Logged(() => Load("Bedroom")));
        // 7 matches no product, so nothing is bought; 50 maps to gummies_b, which the unpaid store
        // declines.
        Assert.DoesNotContain("Purchas", Logged(() => { IAPManager.Instance.BuyGummy(7); Engine.Step(); }));
        string bought = Logged(() => { IAPManager.Instance.BuyGummy(50); Engine.Step(); });
        Assert.Contains("Purchasing product asychronously: 'gummies_b'", bought);
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'gummies_b', PurchaseFailureReason: PaymentDeclined", bought);
    }

    [Fact]
    public void PowerupShopSwapsGummiesForPowerupsOrSendsToTheGummyShop()
    {
        Load("Bedroom");
        GameObject common = Find("CommonUI");
        UI.ShowPowerupPrompt();
        Assert.Equal(new[] { "10", "15", "20", "25" }, UI._powerupCosts.Select(t => t.text));
        Assert.Equal(new[] { "+1", "+1", "+1", "+3" }, UI._powerupQuants.Select(t => t.text));

        // Unicorn Blast costs 25, so with no gummies it opens the gummy shop and asks nothing.
        common.SendMessage("OnCallback_Powerup_D");
        Assert.True(UI._shopContainer.activeSelf);
        Assert.False(UI._confirmPrompt.activeSelf);
        common.SendMessage("OnCallback_Shop_Close");
        Engine.Run(0.5f);

        SetGummies(30);
        common.SendMessage("OnCallback_Powerup_D");
        Assert.Equal("Swap?", UI._confirmTitle.text);
        Assert.Equal("Buy three Unicorn Blast for 25 gummies?", UI._confirmMessage.text);
        // Confirming charges 25 of 30 and adds three Unicorn Blasts, saved as powerupD in
        // PLAYER_DATA.
        common.SendMessage("OnCallback_ShowConfirmPrompt_Confirm");
        Assert.Equal(5, Player.Gummies);
        Assert.Equal(3, Player.UnicornBlast);
        Assert.False(UI._powerupContainer.activeSelf);
        Assert.Contains("\"powerupD\":3", PlayerPrefs.GetString("PLAYER_DATA"));
    }

    [Fact]
    public void SingularPowerupIsBoughtAndFliesToItsButtonInTheLevel()
    {
        Load("Bedroom");
        GlobalController.SetChapterLevel(new ChapterLevel(0, 0));
        Load("Levels");
        SetGummies(20);
        Transform target = PowerupUI.Instance._btnPowerupB.transform;
        // The powerup button is moved to a known spot for the flight check.
        target.position = new Vector3(300, 400, 0);

        UI.ShowPowerupSingularPrompt(GlobalController.GetConsumerInfo(C.PowerupB));
        Assert.True(UI._powerupSingularContainer.activeSelf);
        Assert.Equal("Star Blast", UI._powerupSingularTitle.text);
        Assert.Equal("15", UI._powerupSingularCost.text);
        Assert.Equal("+1", UI._powerupSingularQuan.text);

        // 15 of 20 gummies buy one Star Blast, logged with PowerUps as the currency.
        UI.OnCallback_PowerupSingular_Purchase();
        Assert.Equal(5, Player.Gummies);
        Assert.Equal(1, Player.StarBlast);
        Assert.False(UI._powerupSingularContainer.activeSelf);
        Assert.Equal("StarBlast", LastPurchase()["product.name"]);
        Assert.Equal("PowerUps", LastPurchase()["product.currency"]);

        // The first EffectsUI child is the flying copy: within 0.7 s it is near the button, and by
        // 0.9 s it is gone.
        Transform copy = EffectsUI.Instance.transform.GetChild(0);
        Engine.Run(0.7f);
        Assert.True(Vector3.Distance(copy.position, target.position) < 60f);
        Engine.Run(0.2f);
        Assert.Equal(0, EffectsUI.Instance.transform.childCount);
    }

    [Fact]
    public void StarterPackIsOfferedToANewSaveAndGrantedOnceWhenPaid()
    {
        Load("Bedroom");
        IncentiveManager offer = IncentiveManager.Instance;
        Assert.True(offer._container.activeSelf);
        // A new save is offered the pack with just under 48 hours left, shown as 1d 23h.
        Assert.Equal("1d 23h", offer._txtTimer.text);

        UI.ShowIncentivePrompt();
        Engine.Step();
        Assert.True(UI._starterPackContainer.activeSelf);
        Assert.False(offer._container.activeSelf);
        Assert.Equal("1d 23h Remaining", UI._starterPackATimer.text);
        Assert.Equal(new[] { "100", "250" }, UI._starterPackQuantities.Select(t => t.text));
        Assert.Equal(new[] { "USD29.00", "USD44.00" }, UI._starterPackWorth.Select(t => t.text));

        // The unpaid B pack fails and sets nothing.
        UI._iapButton[1].PurchaseProduct();
        Engine.Step();
        Assert.True(UI._PurchaseFailedPrompt.activeSelf);
        Assert.False(Player._PlayerSaveData.starterPack);
        Assert.Equal(0, Player.Gummies);
        UI.OnCallback_PurchaseFailed_Close();

        StandInStore.paid = true;
        // Paid pack A grants 100 gummies, two of each powerup and unlimited lives, then closes and
        // hides the offer.
        UI._iapButton[0].PurchaseProduct();
        Engine.Step();
        Assert.Equal(100, Player.Gummies);
        Assert.Equal(new[] { 2, 2, 2, 2 }, new[] { Player.StrawberryBlasts, Player.StarBlast, Player.LineBlast, Player.UnicornBlast });
        Assert.True(LivesManager.Instance.HasUnlimtiedLives());
        Assert.Equal("StarterPackA", LastPurchase()["product.name"]);
        Assert.False(UI._starterPackContainer.activeSelf);
        Assert.False(offer._container.activeSelf);

        // After Restart the starterPack flag keeps the offer hidden.
        Restart();
        Load("Bedroom");
        Assert.True(PlayerManager.Instance._PlayerSaveData.starterPack);
        Assert.Equal(100, PlayerManager.Instance.Gummies);
        Assert.False(IncentiveManager.Instance._container.activeSelf);
    }

    [Fact]
    public void RewardPromptShowsTheRewardAndGrantsItOnCloseOnlyWhereAsked()
    {
        Load("Bedroom");
        // The last argument true grants the reward on close; nothing is added while it shows.
        UI.ShowRewardPrompt(C.PowerupC, 2, Find("BedroomUI"), "ButtonBack", true);
        Assert.True(UI._rewardPrompt.gameObject.activeSelf);
        Assert.Equal("Line Blast", UI._rewardPrompt._txtName.text);
        Assert.Equal("+2", UI._rewardPrompt._txtQuantity.text);
        Assert.Equal(0, Player.LineBlast);

        // After closing, the chapter select window is open and the two Line Blasts are granted and
        // saved.
        UI.CloseRewardPrompt();
        Assert.False(UI._rewardPrompt.gameObject.activeSelf);
        Assert.True(BedroomUI.Instance._chapterSelectWindow.activeSelf);
        Assert.Equal(2, Player.LineBlast);
        Assert.Contains("\"powerupC\":2", PlayerPrefs.GetString("PLAYER_DATA"));

        // With false, closing grants nothing.
        UI.ShowRewardPrompt(C.Gummies, 10, null, null, false);
        Assert.Equal("+10", UI._rewardPrompt._txtQuantity.text);
        UI.CloseRewardPrompt();
        Assert.Equal(0, Player.Gummies);
    }

    [Fact]
    public void SettingsMuteShowDebugReadoutsAndConsumerBarAndNukeStartsAFreshSave()
    {
        Load("Bedroom");
        // Mute sets the listener volume to 0 and back to 1, swapping the icon each time.
        UI.MuteToggle();
        Assert.Equal(0f, AudioListener.volume);
        Assert.Same(UI._muteOff, UI._imgMute.sprite);
        UI.MuteToggle();
        Assert.Equal(1f, AudioListener.volume);
        Assert.Same(UI._muteOn, UI._imgMute.sprite);

        Assert.Equal("0", UI._consumerGummies.text);
        Assert.Equal("5/5", UI._consumerLives.text);
        // The gummies effect is on at zero gummies and off at 25.
        Assert.True(UI._consumerGummiesFx.activeSelf);
        SetGummies(25);
        Engine.Step();
        Assert.Equal("25", UI._consumerGummies.text);
        Assert.False(UI._consumerGummiesFx.activeSelf);

        GameObject bedroom = Find("BedroomUI");
        Assert.False(UI._debugFps.gameObject.activeSelf);
        // Debug mode shows the frame rate and target readouts, both 30 here, and hides them again.
        bedroom.SendMessage("ToggleDebug");
        Engine.Run(1f);
        Assert.Equal("30 FPS", UI._debugFps.text);
        Assert.Equal("30 TARGET", UI._debuTarget.text);
        Assert.True(UI._debuTarget.gameObject.activeSelf);
        bedroom.SendMessage("ToggleDebug");
        Engine.Step();
        Assert.False(UI._debugFps.gameObject.activeSelf);

        // Nuke asks to quit, removes PATCH_CHECK_LIVES and leaves a fresh save with zero gummies
        // after Restart.
        bedroom.SendMessage("NukeThisMother");
        Assert.True(Engine.quitRequested);
        Assert.False(PlayerPrefs.HasKey("PATCH_CHECK_LIVES"));
        Restart();
        Load("Bedroom");
        Assert.Equal(0, PlayerManager.Instance.Gummies);
    }

    [Fact]
    public void StarterPackTimeLeftIsFormattedAndTheOfferEndsAfter48Hours()
    {
        Load("Bedroom");
        IncentiveManager offer = IncentiveManager.Instance;
        long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        offer.HideIncentive();
        // With 2 as the last argument, a timestamp one hour old shows the badge and one three
        // hours old hides it.
        offer.SerialiseObject("Gummies-10", (unix - 3600).ToString(), 2f);
        Assert.True(offer._container.activeSelf);
        offer.SerialiseObject("Gummies-10", (unix - 3 * 3600).ToString(), 2f);
        Assert.False(offer._container.activeSelf);
        offer.ShowIncentive();

        DateTime now = LivesManager.Instance.GetCurrentDateTime();
        // 48 h minus 47 h 14 m 49.5 s leaves 45 m 10.5 s, shown as 45m 10s, with seconds shown
        // only under an hour.
        Player._PlayerSaveData.initialTimestamp = now.AddHours(-47).AddMinutes(-14).AddSeconds(-49.5).ToFileTime();
        Assert.Equal("45m 10s", offer.GetTimeFormatted());
        Assert.True(offer.AllowStarterPack());
        // 46 hours in leaves 2 hours; 1.1 s later that reads 1h 59m.
        Player._PlayerSaveData.initialTimestamp = now.AddHours(-46).ToFileTime();
        Engine.Run(1.1f);
        Assert.Equal("1h 59m", offer._txtTimer.text);

        // Two more hours pass the 48-hour limit: the offer ends and ShowIncentive cannot bring it
        // back.
        Engine.Step(7200f);
        Engine.Run(1.1f);
        Assert.False(offer._container.activeSelf);
        Assert.False(offer.AllowStarterPack());
        offer.ShowIncentive();
        Assert.False(offer._container.activeSelf);
    }

    [Fact]
    public void UnpaidOrUnissuedReceiptsArePurchaseFailuresThatGrantNothing()
    {
        Load("Bedroom");
        var forged = new Product();
        // A blank Product fails whether or not the store pays.
        Assert.False(UI.ProcessPurchase(forged));
        StandInStore.paid = true;
        Assert.False(UI.ProcessPurchase(forged));

        UI.ShowShopPrompt();
        // Through the shop callback it shows the failure prompt; through the incentives callback
        // it grants nothing, and no purchase is logged.
        UI.OnCallback_Shop_OnPurchaseComplete(forged);
        Assert.True(UI._PurchaseFailedPrompt.activeSelf);
        Assert.True(UI._shopContainer.activeSelf);
        UI.OnCallback_Incentives_OnPurchaseComplete(forged);
        Assert.Equal(0, Player.Gummies);
        Assert.False(Player._PlayerSaveData.starterPack);
        Assert.False(LivesManager.Instance.HasUnlimtiedLives());
        Assert.DoesNotContain(Analytics.events, e => e.Key == "Purchases");
    }

    [Fact]
    public void PowerupsAreChargedTheirSettingsPrice()
    {
        Load("Bedroom");
        // Exactly enough for one each of A, B and C, 10 + 15 + 20 = 45, so the balance ends at 0.
        SetGummies(GlobalController.costPowerupA + GlobalController.costPowerupB + GlobalController.costPowerupC);
        UI.ShowPowerupPrompt();
        foreach (C powerup in new[] { C.PowerupA, C.PowerupB, C.PowerupC })
        {
            GlobalController.ConsumableInfo info = GlobalController.GetConsumerInfo(powerup);
            int gummies = Player.Gummies;
            // PowerupA becomes OnCallback_Powerup_A.
            Find("CommonUI").SendMessage("OnCallback_" + powerup.ToString().Replace("up", "up_"));
            Assert.Equal("Buy one " + info.name + " for " + info.cost + " gummies?", UI._confirmMessage.text);
            UI.OnCallback_ShowConfirmPrompt_Confirm();
            Assert.Equal(gummies - info.cost, Player.Gummies);
        }
        Assert.Equal(new[] { 10, 15, 20 }, new[] { C.PowerupA, C.PowerupB, C.PowerupC }.Select(p => GlobalController.GetConsumerInfo(p).cost));
        Assert.Equal(0, Player.Gummies);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Player.StrawberryBlasts, Player.StarBlast, Player.LineBlast });
    }
}
