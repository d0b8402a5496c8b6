using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The start, tried as a new user would, on an empty data folder and again on the same one.</summary>
public class StartTests : GameTest
{

	/// <summary>
	/// Looked up on each use, so after a second boot it finds the Menu of the new scene rather than
	/// one from the first boot.
	/// </summary>
	static Menu Menu => UnityEngine.Object.FindObjectOfType<Menu>();

	[Fact]
	public void FirstStartOpensTheMenuAndAsksAboutAutomaticUpdate()
	{
		player.Boot(dir, 1920, 1080);

		// A first start copies the shipped lists into the data folder unchanged; later starts read
		// that copy.
		Assert.Equal(File.ReadAllText(Path.Combine(MainScene.AssetsFolder, "Decks.csv")), File.ReadAllText(Path.Combine(dir, "Data", "Decks.csv")));
		Assert.Equal(File.ReadAllText(Path.Combine(MainScene.AssetsFolder, "Talents.csv")), File.ReadAllText(Path.Combine(dir, "Data", "Talents.csv")));
		Assert.NotEmpty(Game.allTalents);
		AssertEveryCardInPool();
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.True(Game.canvasH.gameObject.activeSelf);
		Assert.False(Game.canvasV.gameObject.activeSelf || Game.canvasS.gameObject.activeSelf);
		Assert.False(Game.loadingScreen.activeSelf);
		Assert.False(Game.isLoading);

		string screen = player.Screen();
		Assert.Contains("[button] new Saveslot button: New Avatar", screen);
		Assert.StartsWith("Automatic update is disabled.", Menu.updateButtonText.text);
		Assert.Contains("Automatic update is disabled.", screen);
		Assert.True(Game.alertWindow.activeSelf);
		Assert.Contains("Would you like to enable automatic update?", screen);
		Assert.Contains("[button] AlertCancel: No", screen);
		Assert.Contains("[button] AlertConfirm: Yes", screen);
		// While the alert is open, other clicks are refused with this message and the state stays
		// on the Menu.
		Assert.Equal("The alert is open: answer it first.", player.Run("click new Saveslot button")); // the alert covers the screen
		Assert.IsType<Menu>(GameManager.GameState);

		Assert.Equal("", player.Run("click AlertCancel"));
		Assert.False(Game.alertWindow.activeSelf);
		Assert.DoesNotContain("Alert:", player.Screen());
		Assert.False(Game.gameSettings.HasFlag(GameManager.Settings.AutoUpdateData));
	}

	[Fact]
	public void SecondStartReadsTheDataFolderAndDoesNotAskAgain()
	{
		player.Boot(dir, 1920, 1080);
		SaveController.Save(); // a save slot, as the game makes one
		string decks = Path.Combine(dir, "Data", "Decks.csv");
		// Renames card 1, so reading that name back proves the list came from the data folder and
		// not from the assets.
		File.WriteAllText(decks, File.ReadAllText(decks).Replace(",Shove,", ",Mighty Shove,") + "\n"); // ends with a newline, as most text files do

		// Same folder, so the lists and the declined answer are already there and no alert comes
		// up.
		player.Boot(dir, 1920, 1080);

		Card card = CardManager.pool.Single(c => c.id == 1);
		Assert.Equal("Mighty Shove", card.cardName);
		Assert.Equal("Mighty Shove", card.nameDisplay.text);
		AssertEveryCardInPool();
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.False(Game.alertWindow.activeSelf);
		string screen = player.Screen();
		Assert.Contains("[button] Saveslot 1: ", screen);
		Assert.Contains("[button] new Saveslot button: New Avatar", screen);
		Assert.DoesNotContain("Alert:", screen);

		// Regenerating must replace the cards, not add to them; the child count below would grow
		// if the old cards stayed.
		Assert.Equal("", player.Run("call CardGenerator.GenerateCards")); // as an update's "Refresh now" does while the Menu shows
		AssertEveryCardInPool();
		Assert.Equal(CardManager.totalCards, Game.cards.GetComponentsInChildren<Card>(true).Length);
		Run("click Saveslot 1:"); // the unnamed avatar's slot, named "Saveslot 1: "
		Assert.IsType<TalentsPicker>(GameManager.GameState);
	}

	/// <summary>
	/// Every card is in the pool exactly once: no duplicate ids, none destroyed (a destroyed Unity
	/// object converts to false), and the deck is empty.
	/// </summary>
	static void AssertEveryCardInPool()
	{
		Assert.Equal(CardManager.totalCards, CardManager.pool.Count);
		Assert.Equal(CardManager.pool.Count, CardManager.pool.Select(c => c.id).Distinct().Count());
		Assert.All(CardManager.pool, c => Assert.True(c && c.cardState == Card.CardState.Pool));
		Assert.Empty(CardManager.deck);
	}
}
