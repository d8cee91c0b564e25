/*
 * Tests of what happens when a level runs out of energy, and of the store, each driven through the
 * HostTest host by simulated touches and taps on named buttons, then checked against the rendered
 * Screen text, the player data, saved values and the ad, billing and analytics hosts.
 * RunOutOfEnergy sets up a level with little energy and plays until the energy is gone, and
 * AssertLostToTheMenu checks the return to the start menu with no level won. Tests that need a
 * different setup (failing billing, the dummy ad provider, resources without ad settings) call
 * Start with it before calling RunOutOfEnergy.
 */
using System;
using System.IO;
using System.Linq;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Ads;
using Brinonor.OilHunt2.Save;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Losing a level: the continue offer, tokens, ads, the oil flood; and buying in the store.</summary>
public class ContinueTests : HostTest
{
    /// <summary>Starts a level with little energy and runs until the continue offer (or the loss).</summary>
    void RunOutOfEnergy(int tokens = 0)
    {
        // The token count is set before PlayLevel, so the offer shows it; the default of zero
        // makes a tap on ContinueToken open the store instead of continuing.
        App.PlayerData.continueTokenCount.Value = tokens;
        GameSettings.Instance.movement.startingEnergy = 8f;
        // With the ratio at zero the continue offer appears;
        // BelowTheContinueRatioTheGameIsLostWithoutAnOffer leaves this unset and gets the
        // crossed-out button instead.
        GameSettings.Instance.party.continueRatio = 0f;
        PlayLevel();
        // One-second touches alternate between 0.9 and 0.1 of the screen width, so the player
        // walks right and then back. The loop stops as soon as energy reaches zero, or after 20
        // touches.
        for (int i = 0; i < 20 && Game.PlayerEnergy.Value > 0f; i++) Host.Touch(1f, new Vector2(i % 2 == 0 ? 0.9f : 0.1f, 0.5f));
        // Half a second more lets the offer screen appear before the caller reads Screen.
        EngineHost.Run(0.5f);
    }

    /// <summary>A lost game leaves the player hanging from the balloon in the menu, no level won.</summary>
    void AssertLostToTheMenu()
    {
        // The win count is read before the wait, so the later check shows that the loss added no
        // win.
        int won = App.PlayerData.levelsWon.Value;
        EngineHost.Run(4f);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(won, App.PlayerData.levelsWon.Value);
        Assert.Equal("balloonHang", StartMenu.Instance.Player.SpineSprite.AnimationState.GetCurrent(0).Animation.Name);
    }

    [Fact]
    public void AContinueWithATokenRestoresEnergyAndPlayGoesOn()
    {
        RunOutOfEnergy(2);
        Assert.Contains("[ContinueToken]", Screen);
        // The token count is drawn on its own indented line under the button, so this matches the
        // count of 2 and not another number.
        Assert.Contains("\n  2\n", Screen);

        Tap("ContinueToken");

        Assert.Equal(1, App.PlayerData.continueTokenCount.Value);
        Assert.Equal(4f, Game.PlayerEnergy.Value);
        Assert.DoesNotContain("[ContinueToken]", Screen);
        Host.Touch(0.5f, new Vector2(0.9f, 0.5f));
        Assert.True(Game.Player.MoveSpeed != 0f);
    }

    [Fact]
    public void WithoutTokensTheStoreOpensOverTheOfferOrTheGameEndsWhenItIsNotReady()
    {
        RunOutOfEnergy();
        Tap("ContinueToken");
        Assert.Contains("[BuyPackSmall]", Screen);
        Assert.Contains("[ContinueAd]", Screen);

        // Restarts with billing initialisation failing. The second run then has no store to open,
        // so the tap ends the game.
        Start(() => BillingHost.InitializeFails = true);
        RunOutOfEnergy();
        Tap("ContinueToken");
        Assert.DoesNotContain("[BuyPackSmall]", Screen);
        AssertLostToTheMenu();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ARewardedAdContinuesWithEitherProvider(bool dummyAds)
    {
        // Set before Start so the restarted host uses the chosen ad provider.
        Host.UseDummyAds = dummyAds;
        Start();
        RunOutOfEnergy();
        Tap("ContinueAd");
        // The dummy provider shows an in-game "Test ad" with time stopped and pays only on a
        // Reward tap. The other provider goes through AdsHost, which records each ad shown.
        if (dummyAds)
        {
            Assert.Contains("Test ad", Screen);
            Assert.Equal(0f, Time.timeScale);
            Tap("Reward");
        }
        EngineHost.Run(0.5f);

        Assert.Equal(dummyAds ? 0 : 1, AdsHost.Shown.Count);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(4f, Game.PlayerEnergy.Value);
        Assert.DoesNotContain("[ContinueAd]", Screen);

        // Runs out of energy a second time in the same level. The search for "[ContinueAd" with no
        // closing bracket fails on both the plain and the crossed-out ad button, so neither one is
        // offered again, while the token offer still is.
        for (int i = 0; i < 20 && Game.PlayerEnergy.Value > 0f; i++) Host.Touch(1f, new Vector2(i % 2 == 0 ? 0.9f : 0.1f, 0.5f));
        EngineHost.Run(0.5f);
        Assert.Contains("[ContinueToken]", Screen);
        Assert.DoesNotContain("[ContinueAd", Screen);
    }

    [Fact]
    public void BelowTheContinueRatioTheGameIsLostWithoutAnOffer()
    {
        GameSettings.Instance.movement.startingEnergy = 8f;
        PlayLevel();
        // 80 quarter-second touches switch side every fourth touch (i / 4 % 2), which is once a
        // second. This spends the energy without meeting the continue ratio.
        for (int i = 0; i < 80 && Game.PlayerEnergy.Value > 0f; i++) Host.Touch(0.25f, new Vector2(i / 4 % 2 == 0 ? 0.9f : 0.1f, 0.5f));
        EngineHost.Run(0.1f);
        // " x" marks the token button as crossed out. No tap follows, and 1.2 s later the game is
        // over.
        Assert.Contains("[ContinueToken x]", Screen);
        EngineHost.Run(1.2f);
        Assert.Contains("Game over", Screen);
    }

    [Fact]
    public void AClosedAdGivesNoRewardAndTheGameIsLost()
    {
        Host.UseDummyAds = true;
        Start();
        RunOutOfEnergy();
        Tap("ContinueAd");
        // Closes the dummy ad without the reward tap.
        Tap("Close");
        EngineHost.Run(0.2f);
        Assert.Contains("Ad reward not given", Screen);
        Tap("OK");
        AssertLostToTheMenu();
    }

    [Fact]
    public void WithoutTheAdNetworkTheOfferShowsTheNoAdsNotice()
    {
        // Copies every JSON resource except AdMobSettings.json into a Resources folder under
        // DataPath. Pointing the host there makes the game start without that settings file.
        var resources = Path.Combine(DataPath, "Resources");
        foreach (var file in Directory.GetFiles(EngineHost.ResourcesDirectory, "*.json", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(resources, Path.GetRelativePath(EngineHost.ResourcesDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            if (!file.EndsWith("AdMobSettings.json")) File.Copy(file, copy);
        }
        var original = EngineHost.ResourcesDirectory;
        EngineHost.ResourcesDirectory = resources;
        try
        {
            Start();
            RunOutOfEnergy();
            Tap("ContinueAd");
        }
        finally { EngineHost.ResourcesDirectory = original; }

        Assert.False(App.Ads.CanShowUserAds(AdType.Continue, false));
        Assert.Contains("Sorry, no ads to show at this time", Screen);
        Assert.Contains("[ContinueAd x]", Screen);
    }

    [Fact]
    public void DecliningCountsTheFloodAndReturnsToTheMenuAsALoss()
    {
        RunOutOfEnergy();
        // The countdown starts at 2 games. Declining takes it to 1 and saves that value.
        Assert.Contains("Oil flood in 2 games", Screen);
        Tap("Background");
        Tap("NoThanks");
        EngineHost.Run(1.5f);
        Assert.Contains("Oil flood in 1 games", Screen);
        Assert.Contains("Game over", Screen);
        Assert.Equal(1, new EasySaveAdapter().Values.oilFloodCount);

        AssertLostToTheMenu();
        // A further 4 s in the menu leaves the player hanging, so the pose does not revert.
        EngineHost.Run(4f);
        Assert.Equal("balloonHang", StartMenu.Instance.Player.SpineSprite.AnimationState.GetCurrent(0).Animation.Name);
    }

    [Fact]
    public void ACountdownThatRunsOutLosesTheGame()
    {
        RunOutOfEnergy();
        // Four background taps and 1.5 s with no other input end the game.
        for (int i = 0; i < 4; i++) Tap("Background");
        EngineHost.Run(1.5f);
        Assert.Contains("Game over", Screen);
    }

    [Fact]
    public void AFloodFillsTheCavesOfTheNextLevelAndAWinRestartsTheCount()
    {
        // With the count at 1, one declined continue sets the flood pending, stores flood index 1
        // and sets the count back to 3.
        App.PlayerData.oilFloodCount.Value = 1;
        RunOutOfEnergy();
        Tap("NoThanks");
        Assert.True(App.OilFloodPending);
        Assert.Equal((1, 3), (App.PlayerData.oilFloodIndex, App.PlayerData.oilFloodCount.Value));
        // 8 s takes the lost game back to the menu before the next level is started.
        EngineHost.Run(8f);

        GameSettings.Instance.movement.startingEnergy = 50f;
        PlayLevel();
        // Every cave of the next level starts with amount 40 and oil level 1, and starting that
        // level clears the pending flag.
        Assert.All(Game.Caves, c => Assert.Equal((40f, 1f), (c.Amount, c.OilLevel)));
        Assert.False(App.OilFloodPending);

        // Ending this game through DebugEndGame(false) leaves the count at 3.
        Game.DebugEndGame(false);
        Assert.Equal(3, App.PlayerData.oilFloodCount.Value);
    }

    [Fact]
    public void APurchaseAnswersUnpaidAndGrantsNothing()
    {
        // Without ApproveNextPurchase the billing host does not complete the purchase: no tokens,
        // no purchase flag, and a PurchaseFail analytics event for pack_small.
        Tap("Store");
        Tap("BuyPackSmall");
        EngineHost.Run(0.1f);

        Assert.Equal(0, App.PlayerData.continueTokenCount.Value);
        Assert.False(App.Store.HasPurchased);
        Assert.Contains(AnalyticsHost.Events, e => e.StartsWith("Error|Info|PurchaseFail|pack_small|"));
    }

    [Fact]
    public void APurchaseATestApprovesGrantsTheTokensAndNoAds()
    {
        Tap("Store");
        // Approval is set before the tap, so it applies to this purchase.
        BillingHost.ApproveNextPurchase();
        Tap("BuyPackMedium");
        EngineHost.Run(0.1f);

        // The medium pack gives 10 tokens and the NoAds tier. Both the purchase flag and the token
        // count are saved.
        Assert.Equal(10, App.PlayerData.continueTokenCount.Value);
        Assert.Equal(AdTier.NoAds, App.Ads.Tier);
        Assert.True(new EasySaveAdapter().GetValue("HasPurchased", false, true));
        Assert.Equal(10, new EasySaveAdapter().Values.continueTokens);
        Assert.Contains("\n  10\n", Screen);

        // Initialisation is run again with billing failing. After that, a buy tap shows the
        // unavailable message instead of buying.
        BillingHost.InitializeFails = true;
        App.Store.Initialize().Subscribe();
        EngineHost.Run(0.1f);
        Tap("BuyPackSmall");
        Assert.Contains("The store is not available right now.", Screen);
    }
}
