/*
 * Tests the Menu by booting the whole game through a Player that works in a fresh temporary folder
 * and takes text commands such as "click", "type", "call" and "screen". Sounds and opened
 * addresses are printed rather than played, so the constructor points Console.Out at a
 * StringWriter for the whole test. The single-string Run clears that buffer and returns what one
 * command printed. A second Boot in the same test stands for the next start and reads back
 * whatever the first one saved to PlayerPrefs. Dispose restores the console before the base class
 * deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Settings = GameManager.Settings;

/// <summary>The Menu's own jobs (options, delete all saves, exit, the window's canvases, sounds), tried as a new user would.</summary>
public class MenuTests : GameTest
{
	/// <summary>
	/// Kept so that Dispose can put the real console back.
	/// </summary>
	readonly TextWriter console = Console.Out;
	readonly StringWriter heard = new StringWriter();

	public MenuTests()
	{
		// Redirected before any Boot, so output printed while the game starts also lands in heard.
		Console.SetOut(heard);
	}

	public override void Dispose()
	{
		// Restored before base.Dispose, so a failure while deleting the folder still leaves later
		// tests with a working console.
		Console.SetOut(console);
		base.Dispose();
	}

	/// <summary>
	/// Looked up on each read, so after another Boot it reaches whichever Menu is in the scene at
	/// that time.
	/// </summary>
	static Menu Menu => UnityEngine.Object.FindObjectOfType<Menu>();

	void Boot(int width = 1920, int height = 1080)
	{
		player.Boot(dir, width, height);
		// Cancelled only when shown, so a Boot on data that was already saved goes straight on.
		if (Game.alertWindow.activeSelf) Run("click AlertCancel"); // the first start's question
	}

	/// <summary>Runs a command (it must be carried out) and returns what it printed (sounds, addresses).</summary>
	string Run(string command)
	{
		// Clearing first makes the returned text hold only this command's output. A one-string
		// call resolves to this method rather than GameTest's params overload, so every single
		// command in these tests is captured.
		heard.GetStringBuilder().Clear();
		// player.Run returns "" when the command was carried out and an error text otherwise, such
		// as the "not interactable" text checked further down.
		Assert.Equal("", player.Run(command));
		return heard.ToString();
	}

	[Fact]
	public void OptionsChangeTheSettingsAndTheNextStartReadsThemBack()
	{
		Boot();
		Run("click Options");
		Assert.True(Menu.optionsMenu.activeSelf);
		Assert.False(Menu.mainMenu.activeSelf);

		// The toggle shows rules as enforced, so clicking it sets DontEnforceRules.
		Run("click EnforceRules");
		Run("click AntiAliasing");
		Assert.Equal(PostProcessLayer.Antialiasing.FastApproximateAntialiasing, Game.mainCamera.GetComponent<PostProcessLayer>().antialiasingMode);
		Run("click MuteSounds");
		Run("click HorizontalMode");
		Run("click VerticalMode");
		// VerticalMode was clicked last, so it is the second screen mode that is off, which leaves
		// SquareMode as the only one still on.
		Assert.Equal(Settings.DontEnforceRules | Settings.AntiAliasing | Settings.MuteSounds | Settings.NoHorizontalScreen | Settings.NoVerticalScreen, Game.gameSettings);
		// Two screen modes off: the last one cannot be turned off; one back on frees it again.
		Assert.Equal("'SquareMode' is not interactable.", player.Run("click SquareMode"));
		Run("click VerticalMode");
		Assert.True(Menu.toggleSquareMode.enabled);
		// Turned off again: the saved settings checked after the restart leave out AntiAliasing
		// and NoVerticalScreen.
		Run("click AntiAliasing");
		Assert.Equal(PostProcessLayer.Antialiasing.None, Game.mainCamera.GetComponent<PostProcessLayer>().antialiasingMode);

		// The volume: kept to 0..100, sets both channels and the scroll volume; a bad number changes nothing.
		Run("type Volume 150");
		// 150 is clamped to the top of the range, 100.
		Assert.Equal("100", Menu.volumeSetting.text);
		Run("type Volume 35");
		Assert.Equal(0.35f, Game.channel1.volume, 3);
		Assert.Equal(0.35f, Game.channel2.volume, 3);
		Assert.Equal(0.35f, Game.scrollVolume, 3);
		// A field that holds no number leaves both the channels and the saved volume at 0.35.
		Run("type Volume abc");
		Assert.Equal(0.35f, Game.channel1.volume, 3);
		// The step is 10: it starts from the saved 35, not from the unparseable field, and gives
		// 45.
		Run("click VolumeUp"); // from the saved volume when the field holds no number
		Assert.Equal("45", Menu.volumeSetting.text);
		Assert.Equal(0.45f, Game.channel2.volume, 3);
		// 45 − 100 is clamped to 0.
		Run("call Menu.ModifyVolume -100");
		Assert.Equal("0", Menu.volumeSetting.text);
		Run("click VolumeUp");
		Run("click VolumeUp");
		// 0 → 10 → 20 → 10, so the saved volume is 0.1.
		Run("click VolumeDown");
		Assert.Equal(0.1f, Game.scrollVolume, 3);

		Run("click OptionsBack");
		Assert.True(Menu.mainMenu.activeSelf);
		Assert.False(Menu.optionsMenu.activeSelf);

		Boot();
		// This is what survives the restart: AntiAliasing and NoVerticalScreen were toggled back
		// off before leaving Options.
		var saved = Settings.DontEnforceRules | Settings.MuteSounds | Settings.NoHorizontalScreen;
		Assert.Equal(saved, Game.gameSettings);
		Assert.Equal(0.1f, Game.channel1.volume, 3);
		Assert.Equal(0.1f, Game.scrollVolume, 3);
		Run("click Options");
		string screen = player.Screen();
		Assert.Contains("[toggle] EnforceRules: off", screen);
		Assert.Contains("[toggle] HorizontalMode: off", screen);
		// SquareMode shows on because only horizontal is off in the saved flags.
		Assert.Contains("[toggle] SquareMode: on", screen);
		Assert.Contains("[toggle] MuteSounds: on", screen);
		Assert.Contains("[toggle] AntiAliasing: off", screen);
		Assert.Equal("10", Menu.volumeSetting.text);
		Assert.Equal(saved, Game.gameSettings); // showing them changed nothing
	}

	[Fact]
	public void CreditsInstructionsAndReportIssue()
	{
		Boot();
		Run("click Credits");
		Assert.True(Menu.creditsMenu.activeSelf);
		Assert.Contains("CreditsText: ", player.Screen());
		// ReportIssue prints an OpenURL line to the console instead of opening a browser, so the
		// captured output is searched for it.
		Assert.Contains("OpenURL: https://avatarbuilder.example/contact/index/fromapp", Run("click ReportIssue"));
		Run("click CreditsBack");
		Assert.True(Menu.mainMenu.activeSelf);
		Assert.False(Menu.creditsMenu.activeSelf);

		// The logo opens the instructions and hides the save slot list until they are closed.
		Run("click FoFLogo");
		Assert.True(Menu.instructions.activeSelf);
		Assert.False(Menu.saveSlotView.gameObject.activeSelf);
		Assert.Contains("InstructionsText: ", player.Screen());
		Run("click InstructionsClose");
		Assert.False(Menu.instructions.activeSelf);
		Assert.Contains("[button] new Saveslot button: New Avatar", player.Screen());
	}

	[Fact]
	public void DeleteAllSavesAsksThenEmptiesEverything()
	{
		Boot();
		// Called directly, without the UI, to write slot 1 and raise SaveSlotIncrement to 1.
		SaveController.Save();
		Boot();
		Run("click Options");
		Run("click DeleteSaveData");
		Assert.Contains("Are you sure you wish to delete all saved avatars and settings?", player.Screen());
		Assert.Contains("[button] AlertConfirm: Yes", player.Screen());
		Run("click AlertCancel"); // "No"
		Assert.False(Game.alertWindow.activeSelf);
		// Cancelling keeps both the slot data and the counter.
		Assert.True(PlayerPrefs.HasKey("saveslot1data"));
		Assert.Equal(1, PlayerPrefs.GetInt("SaveSlotIncrement", 0));

		Run("click DeleteSaveData");
		Run("click AlertConfirm");
		Assert.False(PlayerPrefs.HasKey("saveslot1data") || PlayerPrefs.HasKey("ActiveSaveSlots"));
		// The -1 default tells a stored 0 apart from a key that is simply missing.
		Assert.Equal(0, PlayerPrefs.GetInt("SaveSlotIncrement", -1));
		// After confirming, the game state is still the Menu and the main menu shows only the
		// new-avatar button.
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.True(Menu.mainMenu.activeSelf);
		Assert.False(Game.alertWindow.activeSelf);
		string screen = player.Screen();
		Assert.Contains("[button] new Saveslot button: New Avatar", screen);
		Assert.DoesNotContain("Saveslot 1", screen);

		// An avatar saved after that is there at the next start.
		SaveController.Save();
		Boot();
		Assert.Contains("[button] Saveslot 1: ", player.Screen());
	}

	[Fact]
	public void ExitEndsThePlayerAndLeavesTheSaves()
	{
		Boot();
		// Leaving the picker through Menu saves the new avatar in slot 1; its data is captured so
		// it can be compared after Exit.
		Run("click new Saveslot button");
		Run("click PickDetective");
		Run("click Menu");
		string save = PlayerPrefs.GetString("saveslot1data", "");
		Run("click Exit");
		// Exit sets both the Player's own Quit flag and StandIn's quit request.
		Assert.True(player.Quit);
		Assert.True(StandIn.QuitRequested);
		// Quitting writes nothing: the slot list and the slot data are the same as before.
		Assert.Equal("1", PlayerPrefs.GetString("ActiveSaveSlots", ""));
		Assert.Equal(save, PlayerPrefs.GetString("saveslot1data", ""));
	}

	[Fact]
	public void TheWindowChoosesTheCanvas()
	{
		Boot();
		// A 1920x1080 window is wider than it is square, so the horizontal canvas is active.
		Assert.Same(Game.canvasH, ActiveCanvas());
		// Placing the exit button differently on the vertical and square layouts shows that
		// MenuPositioner copies the active canvas's values when the canvas switches.
		Game.canvasV.menu.exit.anchoredPosition = new Vector2(11, 22);
		Game.canvasV.menu.exit.sizeDelta = new Vector2(33, 44);
		Game.canvasS.menu.exit.anchoredPosition = new Vector2(55, 66);

		// 1080x1920 is portrait, so the vertical canvas takes over and the cards scaler matches
		// width (0).
		Run("screen 1080 1920");
		AssertCanvas(Game.canvasV, 0f);
		Assert.Equal(new Vector2(11, 22), Menu.GetComponent<MenuPositioner>().exit.anchoredPosition);
		Assert.Equal(new Vector2(33, 44), Menu.GetComponent<MenuPositioner>().exit.sizeDelta);
		Assert.Contains("Screen: 1080x1920 VerticalCanvas", player.Screen());
		// 1200x1000 is close to square, so the square canvas is used and the cards scaler matches
		// height (1).
		Run("screen 1200 1000");
		AssertCanvas(Game.canvasS, 1f);
		Assert.Equal(new Vector2(55, 66), Menu.GetComponent<MenuPositioner>().exit.anchoredPosition);
		Run("screen 1920 1080");
		AssertCanvas(Game.canvasH, 0f);

		// The screen mode settings: no horizontal picks square for a wide window, no square picks by the ratio,
		// no square nor vertical always horizontal; the window is checked again within a minute.
		Run("click Options");
		Run("click HorizontalMode");
		// Turning HorizontalMode off does not switch the canvas straight away; the window is
		// checked again within the minute that Minute runs.
		Minute();
		Assert.Same(Game.canvasS, ActiveCanvas());
		Run("click HorizontalMode");
		Run("click SquareMode");
		// With square off, a 900x1000 window (taller than wide) goes to vertical and 1100x1000
		// goes to horizontal.
		Run("screen 900 1000");
		Assert.Same(Game.canvasV, ActiveCanvas());
		Run("screen 1100 1000");
		Assert.Same(Game.canvasH, ActiveCanvas());
		Run("click VerticalMode");
		// With vertical and square both off, even a tall window gets the horizontal canvas.
		Run("screen 900 1000");
		AssertCanvas(Game.canvasH, 0f);

		// All three turned off (as saved) turn all back on.
		PlayerPrefs.SetInt("SystemSettings", (int)(Settings.NoHorizontalScreen | Settings.NoVerticalScreen | Settings.NoSquareScreen));
		// The saved flags turn off all three modes; loading them resets the settings to Default,
		// so a 1000x1000 window gets the square canvas.
		Boot(1000, 1000);
		Assert.Equal(Settings.Default, Game.gameSettings);
		Assert.True(Menu.toggleHorizontalMode.isOn && Menu.toggleSquareMode.isOn && Menu.toggleVerticalMode.isOn);
		Assert.True(Menu.toggleHorizontalMode.enabled && Menu.toggleSquareMode.enabled && Menu.toggleVerticalMode.enabled);
		Assert.Same(Game.canvasS, ActiveCanvas());
	}

	/// <summary>
	/// Single throws unless exactly one of the three canvases is active, so this also checks that
	/// the canvases never overlap.
	/// </summary>
	static CanvasPositioner ActiveCanvas() =>
		new[] { Game.canvasH, Game.canvasV, Game.canvasS }.Single(c => c.gameObject.activeSelf);

	/// <summary>
	/// Checks that the cards scaler and the Menu's scaler follow the active canvas. match is the
	/// expected matchWidthOrHeight: 0 for the horizontal and vertical canvases and 1 for the square
	/// one.
	/// </summary>
	static void AssertCanvas(CanvasPositioner canvas, float match)
	{
		Assert.Same(canvas, ActiveCanvas());
		Assert.Equal(canvas.ratio, Game.cardsScaler.ratio);
		Assert.Equal(canvas.scaler.referenceResolution, Game.cardsScaler.scaler.referenceResolution);
		Assert.Equal(match, Game.cardsScaler.scaler.matchWidthOrHeight);
		Assert.Equal(canvas.scaler.referenceResolution, Menu.scaler.referenceResolution);
	}

	static void Minute()
	{
		// Runs frames of Player.Step seconds each until about 61 seconds have passed, a little
		// over the minute within which the window is checked again.
		for (int i = 0; i < 61 / Player.Step; i++) StandIn.Frame(Player.Step);
	}

	[Fact]
	public void SoundsPlayOnTheirChannelNeverTheSameTwiceAndNotWhenMuted()
	{
		Boot();
		// The button press comes in numbered variants, hence the digit.
		Assert.Matches(@"^Play ButtonPress \d on Channel1$", Run("click Options").Trim());

		// These six sounds go to Channel2 and every other DefaultSounds value goes to Channel1.
		// The digit is optional because only some sounds have variants.
		var channel2 = new[] { GameManager.DefaultSounds.Warning, GameManager.DefaultSounds.CardMoveSingle, GameManager.DefaultSounds.CardMoveMultiple,
			GameManager.DefaultSounds.SaveAvatar, GameManager.DefaultSounds.LoadAvatar, GameManager.DefaultSounds.ChangeScene };
		foreach (GameManager.DefaultSounds sound in Enum.GetValues(typeof(GameManager.DefaultSounds)))
			Assert.Matches("^Play " + sound + @"( \d)? on " + (channel2.Contains(sound) ? "Channel2" : "Channel1") + "$",
				Run("call Menu.PlayDefaultSound " + (int)sound).Trim());

		var clips = Enumerable.Range(0, 30).Select(_ => Run("call Menu.PlayDefaultSound " + (int)GameManager.DefaultSounds.CardMoveSingle).Trim()).ToList();
		// Thirty plays give exactly three different clips, and the loop below checks that no clip
		// follows itself.
		Assert.Equal(3, clips.Distinct().Count());
		for (int i = 1; i < clips.Count; i++) Assert.NotEqual(clips[i - 1], clips[i]);

		// The scroll sound starts at the scroll volume and a low pitch, and rises while it plays.
		Run("type Volume 60");
		// The scroll sound's AudioSource sits under the save slot view; the true argument lets the
		// search find it even when it is inactive.
		var scroll = Menu.saveSlotView.GetComponentInChildren<AudioSource>(true);
		Assert.Equal("Play Scroll on ScrollSound", Run("call Menu.PlayScrollSound ScrollSound").Trim());
		Assert.Equal(0.6f, scroll.volume, 3);
		// The volume is taken from scrollVolume (0.6); the starting pitch is a fixed low value.
		Assert.Equal(0.6f, scroll.pitch, 3);
		// While the clip is still playing, a call prints nothing and only raises the pitch by that
		// frame's deltaTime.
		Assert.Equal("", Run("call Menu.PlayScrollSound ScrollSound"));
		Assert.Equal(0.6f + Time.deltaTime, scroll.pitch, 3);

		// Muted, not even the click on the mute toggle plays a sound.
		Assert.Equal("", Run("click MuteSounds"));
		Assert.Equal("", Run("call Menu.PlayDefaultSound " + (int)GameManager.DefaultSounds.Warning));
		Assert.Equal("", Run("click OptionsBack"));
		for (int i = 0; i < 30; i++) StandIn.Frame(Player.Step); // the scroll clip (a second) has ended
		Assert.False(scroll.isPlaying);
		// Once the clip has ended, a new scroll sound stays silent because sounds are muted.
		Assert.Equal("", Run("call Menu.PlayScrollSound ScrollSound"));
	}
}
