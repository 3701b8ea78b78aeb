/*
 * Checks that quest tokens in the local inventory count the game events they listen to. Take adds
 * a quest to the inventory and returns its token. Each test then raises GameData events and reads
 * the token's CurrentProgress and isReady.
 */
using Finger.Profile;
using Xunit;

public class QuestTests : TestWorld
{
    /// <summary>
    /// Adds one of the quest to the local profile's inventory and looks the token up again by quest
    /// id, so the test holds the same instance that counts events.
    /// </summary>
    static QuestToken Take(Quest quest)
    {
        quest.AddToInventory(PlayerProfile.local.Inventory, 1);
        return PlayerProfile.local.Inventory.GetItem<QuestToken>(quest.id);
    }

    [Fact]
    public void HeldChallengeCountsItsEvent()
    {
        var token = Take(GameData.Quests[0]);

        GameData.MatchCompleted.Invoke();

        // One MatchCompleted gives progress 1 without being ready. In a later test a third event
        // makes the quest ready, so its goal is 3.
        Assert.Equal(1, token.CurrentProgress);
        Assert.False(token.isReady);
    }

    [Fact]
    public void FailEventResetsTheProgress()
    {
        // CrownReturned counts for this quest, and MatchCompleted is its fail event: two counts,
        // then a match end, brings progress back to 0.
        var token = Take(GameData.Quests[2]);
        GameData.CrownReturned.Invoke();
        GameData.CrownReturned.Invoke();

        GameData.MatchCompleted.Invoke();

        Assert.Equal(0, token.CurrentProgress);
    }

    [Fact]
    public void ProgressStopsOnceReady()
    {
        var token = Take(GameData.Quests[1]);

        // One MatchWon already makes this quest ready. The second event must not raise progress
        // past 1.
        GameData.MatchWon.Invoke();
        GameData.MatchWon.Invoke();

        Assert.True(token.isReady);
        Assert.Equal(1, token.CurrentProgress);
    }

    [Fact]
    public void ProgressIsKeptThroughSaveAndLoadAndCountsOn()
    {
        Take(GameData.Quests[0]);
        GameData.MatchCompleted.Invoke();
        GameData.MatchCompleted.Invoke();
        PlayerProfile.Save();

        Restart();
        // After Restart the token is a new object loaded from the profile, found by the id
        // "quest_matches" that Quests[0] uses, and it keeps the count of 2 saved before.
        var token = PlayerProfile.local.Inventory.GetItem<QuestToken>("quest_matches");
        Assert.Equal(2, token.CurrentProgress);

        // The reloaded token is subscribed again: one more event reaches the goal of 3 and makes
        // it ready.
        GameData.MatchCompleted.Invoke();
        Assert.True(token.isReady);
    }

    [Fact]
    public void ChallengeTakenOutStopsCounting()
    {
        var token = Take(GameData.Quests[0]);

        // Subtracting the quest removes it from the inventory. The old token reference then
        // receives no further events, so its progress stays 0.
        GameData.Quests[0].SubtractFromInventory(PlayerProfile.local.Inventory, 1);
        GameData.MatchCompleted.Invoke();

        Assert.False(PlayerProfile.local.Inventory.HasItem("quest_matches"));
        Assert.Equal(0, token.CurrentProgress);
    }
}
