/*
 * Checks how PlayerProfile.local is created, saved encrypted in PlayerPrefs under its player id,
 * and loaded again after Restart. Also covers Reset, ClearAll and how the selected vehicle is
 * looked up in the inventory. Restart flushes PlayerPrefs and clears the game's statics, so
 * whatever the next access to local returns must come from storage.
 */
using Finger.Profile;
using UnityEngine;
using Xunit;

public class ProfileTests : TestWorld
{
    [Fact]
    public void FirstStartCreatesAndSavesAnEncryptedProfileWithTheDefaults()
    {
        // The first read of local in a fresh world makes a new profile with the default vehicle01
        // and avatar01.
        var profile = PlayerProfile.local;

        Assert.Equal(PlayerProfile.LocalID, profile.PlayerId);
        Assert.Equal(1, profile.Inventory.Count("vehicle01"));
        Assert.Equal(1, profile.Inventory.Count("avatar01"));
        Assert.Equal("vehicle01", profile.SelectedVehicleId);
        Assert.Equal("avatar01", profile.currentAvatarId);

        // The profile is stored under its own PlayerId as key. The id not appearing in the stored
        // text shows the contents are not kept as plain text.
        string stored = PlayerPrefs.GetString(profile.PlayerId);
        Assert.NotEmpty(stored);
        Assert.DoesNotContain(profile.PlayerId, stored);
    }

    [Fact]
    public void NextStartLoadsTheSameProfileWithItsItems()
    {
        var first = PlayerProfile.local;
        first.Name = "Tester";
        GameData.Coin.AddToInventory(first.Inventory, 40);
        // Save comes before Restart. Restart only flushes PlayerPrefs, so changes that were never
        // saved would not reach the loaded profile.
        PlayerProfile.Save();

        Restart();
        var second = PlayerProfile.local;

        // NotSame proves the cache was cleared and the profile was rebuilt from storage; the
        // asserts that follow compare that copy field by field.
        Assert.NotSame(first, second);
        Assert.Equal(first.PlayerId, second.PlayerId);
        Assert.Equal("Tester", second.Name);
        Assert.Equal(40, second.Inventory.Count("coin"));
        Assert.Equal(1, second.Inventory.Count("vehicle01"));
    }

    [Fact]
    public void ResetKeepsOnlyTheNameAndAvatar()
    {
        var old = PlayerProfile.local;
        old.Name = "Tester";
        old.currentAvatarId = "avatar03";
        GameData.Coin.AddToInventory(old.Inventory, 40);
        old.matchesWon = 2;
        PlayerProfile.Save();

        // Reset writes the reset profile itself: the Restart that follows only flushes PlayerPrefs
        // and reloads, yet coins and matchesWon come back as 0 and the default vehicle is present
        // again.
        PlayerProfile.Reset(old);
        Restart();
        var profile = PlayerProfile.local;

        Assert.Equal(old.PlayerId, profile.PlayerId);
        Assert.Equal("Tester", profile.Name);
        Assert.Equal("avatar03", profile.currentAvatarId);
        Assert.Equal(0, profile.Inventory.Count("coin"));
        Assert.Equal(0, profile.matchesWon);
        Assert.Equal(1, profile.Inventory.Count("vehicle01"));
    }

    [Fact]
    public void ResetOfAnotherIdSavesThatProfileAndLoadsNoLocalOne()
    {
        // Resetting an id other than the local one stores a profile under that key, and the second
        // assert shows it never caused the local profile to be made or saved.
        PlayerProfile.Reset("other");

        Assert.True(PlayerPrefs.HasKey("other"));
        Assert.False(PlayerPrefs.HasKey(PlayerProfile.LocalID));
    }

    [Fact]
    public void ClearAllForgetsEveryProfileAndTheLocalId()
    {
        var old = PlayerProfile.local;
        GameData.Coin.AddToInventory(old.Inventory, 40);
        PlayerProfile.Save();

        // ClearAll removes the stored profile. After Restart, local gets a different PlayerId, so
        // the local id was forgotten too, and the new profile starts with no coins.
        PlayerProfile.ClearAll();

        Assert.False(PlayerPrefs.HasKey(old.PlayerId));
        Restart();
        var profile = PlayerProfile.local;
        Assert.NotEqual(old.PlayerId, profile.PlayerId);
        Assert.Equal(0, profile.Inventory.Count("coin"));
    }

    [Fact]
    public void DefaultVehicleIsAnOwnedVehicleStatusTheProfileSelects()
    {
        // With only the defaults, SelectedVehicle is a VehicleStatus whose Definition is
        // GameInfo's default vehicle, named "Bumper".
        var status = PlayerProfile.local.SelectedVehicle;

        Assert.IsType<VehicleStatus>(status);
        Assert.Same(GameInfo.Instance.defaultVehicle, status.Definition);
        Assert.Equal("Bumper", status.Definition.vehicleName);
    }

    [Fact]
    public void SelectedVehicleIsFoundOnlyOnceTheVehicleIsOwned()
    {
        var profile = PlayerProfile.local;
        // Selecting an id the inventory doesn't hold yields null; SelectedVehicle only finds
        // vehicles that are owned.
        profile.SelectedVehicleId = "vehicle02";

        Assert.Null(profile.SelectedVehicle);

        // Adding GameData.Vehicles[1] to the inventory makes the same selected id resolve, so that
        // entry is the one with id "vehicle02".
        GameData.Vehicles[1].AddToInventory(profile.Inventory, 1);

        Assert.Same(GameData.Vehicles[1], profile.SelectedVehicle.Definition);
    }
}
