/*
 * Checks the inventory and reward rules in the shared test world: adding and subtracting tokens,
 * saving and reloading the local profile, battle pass levels, and what a match grants. Tests that
 * reload call Restart and then read PlayerProfile.local again. The Match helper builds a ranked
 * MatchInfo that the match-reward tests pass to GetMatchRewards.
 */
using Finger.Items;
using Finger.Profile;
using Xunit;

public class ItemsTests : TestWorld
{
    static ItemToken Coins(int amount)
    {
        return new ItemToken { Id = "coin", Amount = amount };
    }

    [Fact]
    public void AddCapsTheTotalAtMaxAmountAndMergesById()
    {
        var inventory = new Inventory();

        // 95 plus 10 is capped at the maximum of 100 and still reported as added; once the total
        // is 100, any further coin is refused.
        Assert.True(inventory.Add(Coins(95), 1, 100));
        Assert.True(inventory.Add(Coins(10), 1, 100));
        Assert.False(inventory.Add(Coins(1), 1, 100));

        Assert.Equal(100, inventory.Count("coin"));
        // The second add merged into the first entry instead of making a new one.
        Assert.Single(inventory.GetItems("coin"));
    }

    [Fact]
    public void SubtractRefusesAShortfallAndRemovesAnEmptiedEntry()
    {
        var inventory = new Inventory();
        inventory.Add(Coins(30), 1, 100);

        // Taking 31 from 30 fails and leaves the count as it was.
        Assert.False(inventory.Subtract(Coins(31)));
        Assert.Equal(30, inventory.Count("coin"));

        Assert.True(inventory.Subtract(Coins(30)));
        Assert.False(inventory.HasItem("coin"));

        // Taken by id, the observers hear of it whether the entry stays or goes.
        inventory.Add(Coins(30), 1, 100);
        int updates = 0;
        inventory.OnInventoryUpdateObservers += id => updates++;
        // The first call leaves 20 coins and the second empties and removes the entry; each call
        // notifies once, giving 2.
        Assert.True(inventory.Subtract("coin", 10));
        Assert.True(inventory.Subtract("coin", 20));
        Assert.False(inventory.HasItem("coin"));
        Assert.Equal(2, updates);
    }

    [Fact]
    public void EveryTokenTypeComesBackAsItsOwnTypeAfterSaveAndLoad()
    {
        var profile = PlayerProfile.local;
        GameData.Coin.AddToInventory(profile.Inventory, 40);
        GameData.Quests[0].AddToInventory(profile.Inventory, 1);
        GameData.BattlePass.AddToInventory(profile.Inventory, 150);
        // Set after adding the XP, so the saved battle pass token carries both its amount and its
        // claimed level.
        profile.Inventory.GetItem<BattlePassItemToken>("battlepass01").ClaimedLevel = 2;
        // The selected vehicle here is vehicle01, whose first customization is paint01, as the
        // final assertion confirms.
        profile.SelectedVehicle.SelectedCustomizationId = "paint01";
        PlayerProfile.Save();

        Restart();
        var inventory = PlayerProfile.local.Inventory;

        Assert.IsType<ItemToken>(inventory.GetItem("coin"));
        Assert.IsType<QuestToken>(inventory.GetItem("quest_matches"));
        var pass = Assert.IsType<BattlePassItemToken>(inventory.GetItem("battlepass01"));
        Assert.Equal(150, pass.Amount);
        Assert.Equal(2, pass.ClaimedLevel);
        var vehicle = Assert.IsType<VehicleStatus>(inventory.GetItem("vehicle01"));
        // The same instance: the saved id is resolved back to the game data asset on load.
        Assert.Same(GameData.Vehicles[0].customizations[0], vehicle.SelectedCustomization);
    }

    [Fact]
    public void BattlePassExperienceGivesLevelsUpToItsMaximum()
    {
        var profile = PlayerProfile.local;
        var pass = BattlePass.Current;

        // An empty profile starts at level 1.
        Assert.Equal(1f, pass.GetPlayerLevel(profile));

        // 399 XP gives level 2; one more makes 400, the experience that level 3 requires.
        pass.AddToInventory(profile.Inventory, 399);
        Assert.Equal(2, pass.GetPlayerLevelInt(profile));
        pass.AddToInventory(profile.Inventory, 1);
        Assert.Equal(3, pass.GetPlayerLevelInt(profile));
        Assert.Equal(400, pass.GetRequiredExperience(3));

        // With 5400 XP added in all, experience stops at 2500 and the level at 6.
        pass.AddToInventory(profile.Inventory, 5000);
        Assert.Equal(2500f, pass.GetPlayerExperience(profile));
        Assert.Equal(6, pass.GetPlayerLevelInt(profile));
    }

    [Fact]
    public void LevelRewardsAreMergedByAssetAndGivenToTheInventory()
    {
        var profile = PlayerProfile.local;
        var pass = BattlePass.Current;

        // The range -1 to 99 spans every level; rewards for the same asset are merged, giving 4
        // entries.
        var rewards = pass.GetRewards(-1, 99);
        foreach (var reward in rewards)
        {
            reward.AddToInventory(profile.Inventory);
        }

        Assert.Equal(4, rewards.Count);
        // Coins total 300 while the first level alone gives 100, so coins from more than one level
        // went into a single reward.
        Assert.Equal(300, profile.Inventory.Count("coin"));
        Assert.Equal(100, pass.levels[0].rewards[0].amount);
        Assert.Equal(1, profile.Inventory.Count("avatar03"));
        Assert.Equal(1, profile.Inventory.Count("paint01"));
        // A vehicle reward lands as a VehicleStatus, not a plain token.
        Assert.IsType<VehicleStatus>(profile.Inventory.GetItem("vehicle02"));
    }

    static MatchInfo Match(float seconds, int localPosition, int players)
    {
        // Positions run from 1 to players with score 100 minus the position, so position 1 has the
        // top score. For example, Match(300, 3, 4) gives scores 99, 98, 97 (local) and 96, with
        // the others taking ids 101, 102 and 104.
        var match = new MatchInfo { SessionLength = seconds };
        for (int i = 1; i <= players; i++)
        {
            match.SetPlayer(new MatchPlayerInfo
            {
                playerId = (byte)(i == localPosition ? Network.playerId : 100 + i),
                score = 100 - i
            });
        }
        return match;
    }

    [Fact]
    public void MatchRewardsGiveExperienceFameAndTheLevelsReached()
    {
        // playerId 1 keeps the local id apart from the helper's ids 101 to 104.
        Network.playerId = 1;
        var profile = PlayerProfile.local;

        // Third of four over 300 s: 240 XP, 25 fame, and 100 coins, the first level's reward,
        // since 240 XP passes level 1.
        var rewards = GameInfo.Instance.GetMatchRewards(profile, Match(300, 3, 4));

        Assert.Equal(3, rewards.Count);
        Assert.Same(BattlePass.Current, rewards[0].asset);
        Assert.Equal(240, rewards[0].amount);
        Assert.Same(GameData.Fame, rewards[1].asset);
        Assert.Equal(25, rewards[1].amount);
        Assert.Same(GameData.Coin, rewards[2].asset);
        Assert.Equal(100, rewards[2].amount);
    }

    [Fact]
    public void MatchRewardsSkipClaimedLevelsAndStopExperienceAtTheMaximum()
    {
        Network.playerId = 1;
        var profile = PlayerProfile.local;
        // With 300 XP and level 2 already claimed, the next 240 XP reach a level whose reward is
        // Avatars[2].
        BattlePass.Current.AddToInventory(profile.Inventory, 300);
        profile.Inventory.GetItem<BattlePassItemToken>("battlepass01").ClaimedLevel = 2;

        var rewards = GameInfo.Instance.GetMatchRewards(profile, Match(300, 3, 4));

        Assert.Equal(3, rewards.Count);
        Assert.Same(GameData.Avatars[2], rewards[2].asset);

        BattlePass.Current.AddToInventory(profile.Inventory, 2000);
        // At 2300 XP, first place over 300 s is held to the 200 left below the 2500 maximum.
        rewards = GameInfo.Instance.GetMatchRewards(profile, Match(300, 1, 4));

        Assert.Equal(200, rewards[0].amount);

        BattlePass.Current.AddToInventory(profile.Inventory, 200);
        // At the 2500 maximum no XP or level reward is left, only 50 fame for first place.
        rewards = GameInfo.Instance.GetMatchRewards(profile, Match(300, 1, 4));

        Assert.Single(rewards);
        Assert.Same(GameData.Fame, rewards[0].asset);
        Assert.Equal(50, rewards[0].amount);
    }
}
