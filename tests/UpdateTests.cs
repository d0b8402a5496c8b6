/*
 * Runs the game's data update against a separate server process that serves files from a temporary
 * folder. Each test writes versions.json and optional CSV lists with Serve, launches the server on
 * a free loopback port with StartServer, which also points the game at it through an environment
 * variable, and then boots and clicks the update button. Assertions cover the files written to the
 * data folder, the saved versions, the button text and colour, and the alerts offered. Dispose
 * clears the variable, stops the process and deletes the folder, so the next test starts clean.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>The data update against the update server stand-in (stubs/UpdateServer), started on a free
/// loopback port as the user would start it, with FOF_UPDATE_SERVER pointing the game at it.</summary>
public class UpdateTests : GameTest
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own uniquely named folder
	/// to serve.
	/// </summary>
	readonly string served = Path.Combine(Path.GetTempPath(), "fof-server-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Stays null in tests that never start a server, and Dispose checks for that.
	/// </summary>
	Process server;

	static readonly string ShippedDecks = File.ReadAllText(Path.Combine(MainScene.AssetsFolder, "Decks.csv"));
	static readonly string ShippedTalents = File.ReadAllText(Path.Combine(MainScene.AssetsFolder, "Talents.csv"));
	/// <summary>
	/// The commas match only a whole "Shove" field, so exactly that card's name changes.
	/// </summary>
	static readonly string NewDecks = ShippedDecks.Replace(",Shove,", ",Mighty Shove,");
	/// <summary>
	/// The leading newline anchors the match to the start of a row, so only talent 1's title
	/// changes.
	/// </summary>
	static readonly string NewTalents = ShippedTalents.Replace("\n1,Adventurer,", "\n1,Wanderer,");

	public UpdateTests()
	{
		Directory.CreateDirectory(served);
	}

	public override void Dispose()
	{
		// The variable is process-wide, so it is cleared here or later tests would reach this
		// server.
		Environment.SetEnvironmentVariable(UnityWebRequest.UpdateServerVariable, null);
		if (server != null)
		{
			// Kills the process only if it is still running, then waits so the folder is no longer
			// in use when it is deleted.
			if (!server.HasExited) server.Kill();
			server.WaitForExit();
			server.Dispose();
		}
		if (Directory.Exists(served)) Directory.Delete(served, true);
		base.Dispose();
	}

	static Menu Menu => UnityEngine.Object.FindObjectOfType<Menu>();
	static string DataFile(string dataDir, string name) => File.ReadAllText(Path.Combine(dataDir, "Data", name));

	static int FreePort()
	{
		// Port 0 lets the OS choose an unused port, which is read back and released; nothing
		// reserves it afterward.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>What the server's folder holds: versions.json, and the lists when given.</summary>
	void Serve(string cards, string talents, string app, string decks = null, string talentList = null)
	{
		// Version strings are inserted as given, so callers must pass plain version text.
		File.WriteAllText(Path.Combine(served, "versions.json"),
			"{\"CardsVersion\":\"" + cards + "\",\"TalentsVersion\":\"" + talents + "\",\"AppVersion\":\"" + app + "\"}");
		// Files from earlier Serve calls in the same test stay in the folder, and an empty string
		// still writes an empty file.
		if (decks != null) File.WriteAllText(Path.Combine(served, "Decks.csv"), decks);
		if (talentList != null) File.WriteAllText(Path.Combine(served, "Talents.csv"), talentList);
	}

	/// <summary>dotnet UpdateServer.dll PORT FOLDER (built next to the tests), then FOF_UPDATE_SERVER=http://127.0.0.1:PORT.</summary>
	void StartServer()
	{
		int port = FreePort();
		// Uses the host named by DOTNET_HOST_PATH when it is set, otherwise "dotnet" from the
		// path.
		var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "UpdateServer.dll"));
		start.ArgumentList.Add(port.ToString());
		start.ArgumentList.Add(served);
		var listening = new ManualResetEventSlim();
		server = Process.Start(start);
		// The handler is attached before BeginOutputReadLine, so the readiness line cannot be
		// missed.
		server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Update server listening")) listening.Set(); };
		server.BeginOutputReadLine();
		// Waits up to 30 seconds for the readiness line before failing the test.
		Assert.True(listening.Wait(30000), "the update server did not start");
		SetServer(port);
	}

	static void SetServer(int port) => Environment.SetEnvironmentVariable(UnityWebRequest.UpdateServerVariable, "http://127.0.0.1:" + port);

	/// <summary>A first start that declines automatic update, then a click on the Menu's update button.</summary>
	void BootAndUpdate()
	{
		player.Boot(dir, 1920, 1080);
		Assert.Equal("", player.Run("click AlertCancel"));
		Assert.Equal("", player.Run("click UpdateButton"));
	}

	/// <summary>
	/// Single throws if the id is missing or repeated, so a bad id fails the test at once.
	/// </summary>
	static string CardName(int id) => CardManager.pool.Single(c => c.id == id).cardName;
	static string TalentTitle(int id) => Game.allTalents.Single(t => t.id == id).title;

	[Fact]
	public void NewerCardsAndTalentsAreWrittenAndRefreshNowMakesThem()
	{
		// Cards and talents are newer than the shipped versions and the app version is the same,
		// so both lists are fetched.
		Serve("0.2.0", "0.1.1", "1.0.0", NewDecks, NewTalents);
		StartServer();
		BootAndUpdate();

		Assert.Equal(NewDecks, DataFile(dir, "Decks.csv"));
		Assert.Equal(NewTalents, DataFile(dir, "Talents.csv"));
		Assert.Equal("0.2.0", SaveController.LoadCardsVersion());
		Assert.Equal("0.1.1", SaveController.LoadTalentsVersion());
		Assert.Equal(Color.blue, Menu.updateButtonVisual.color);
		string screen = player.Screen();
		Assert.Contains("UpdateButton: Update ready.", screen);
		Assert.Contains("Cards and Talents have been updated.", screen);
		Assert.Contains("[button] AlertConfirm: Refresh now", screen);
		Assert.Contains("[button] AlertCancel: Next startup", screen);
		// The files are written, but the running game keeps its old cards until Refresh now is
		// chosen.
		Assert.Equal("Shove", CardName(1));

		Assert.Equal("", player.Run("click AlertConfirm"));
		Assert.Equal("Mighty Shove", CardName(1));
		Assert.Equal("Wanderer", TalentTitle(1));
		// The reload replaces the pool without changing its size.
		Assert.Equal(CardManager.totalCards, CardManager.pool.Count);
		Assert.IsType<Menu>(GameManager.GameState);
		Assert.StartsWith("Everything up to date.", Menu.updateButtonText.text);
	}

	[Fact]
	public void NextStartupLeavesTheNewTalentsForTheNextStart()
	{
		// Only talents are newer and no deck list is served, so the deck file is left as shipped.
		Serve("0.1.0", "0.2.0", "1.0.0", null, NewTalents);
		StartServer();
		BootAndUpdate();

		Assert.Contains("AlertText: Talents have been updated.", player.Screen());
		Assert.Equal(ShippedDecks, DataFile(dir, "Decks.csv"));
		Assert.Equal("", player.Run("click AlertCancel"));
		// Next startup leaves the loaded talents alone; the new title appears only after the next
		// boot.
		Assert.Equal("Adventurer", TalentTitle(1));
		Assert.StartsWith("Update ready.", Menu.updateButtonText.text);

		player.Boot(dir, 1920, 1080);
		Assert.Equal("Wanderer", TalentTitle(1));
		Assert.Equal("Shove", CardName(1));
	}

	[Fact]
	public void SameOrOlderVersionsAreUpToDate()
	{
		// Equal or lower versions fetch nothing, and the saved talents version stays at 0.1.0
		// rather than dropping to 0.0.9.
		Serve("0.1.0", "0.0.9", "0.9.0", NewDecks, NewTalents);
		StartServer();
		BootAndUpdate();

		Assert.StartsWith("Everything up to date.", Menu.updateButtonText.text);
		Assert.Equal(Color.green, Menu.updateButtonVisual.color);
		Assert.DoesNotContain("Alert:", player.Screen());
		Assert.Equal(ShippedDecks, DataFile(dir, "Decks.csv"));
		Assert.Equal(ShippedTalents, DataFile(dir, "Talents.csv"));
		Assert.Equal("0.1.0", SaveController.LoadTalentsVersion());
	}

	[Fact]
	public void NewerAppAsksToDownloadAndStopsTheUpdateButton()
	{
		// A newer app version blocks the data update, even though the cards are newer.
		Serve("0.2.0", "0.1.0", "1.0.1", NewDecks);
		StartServer();
		BootAndUpdate();

		Assert.StartsWith("Please download new version.", Menu.updateButtonText.text);
		Assert.Equal(Color.magenta, Menu.updateButtonVisual.color);
		Assert.Equal(ShippedDecks, DataFile(dir, "Decks.csv"));
		Assert.Equal("0.1.0", SaveController.LoadCardsVersion());
		string screen = player.Screen();
		Assert.Contains("A newer version of the app is available.", screen);
		Assert.Contains("[button] AlertConfirm: Download new version", screen);
		Assert.Contains("[button] AlertCancel: Continue on version 1.0.0", screen);

		// The download request is printed to the console, so output is captured and restored in
		// finally even if the click fails.
		var output = Console.Out;
		var printed = new StringWriter();
		Console.SetOut(printed);
		try { Assert.Equal("", player.Run("click AlertConfirm")); }
		finally { Console.SetOut(output); }
		Assert.Contains("OpenURL: https://game.example/downloads", printed.ToString());
		Assert.Equal("'UpdateButton' is not interactable.", player.Run("click UpdateButton"));
	}

	[Fact]
	public void ServerErrorsAreShownAndTheUpdateCanBeTriedAgain()
	{
		var orange = new Color(1, 0.5f, 0, 1);
		// The port is free at that moment, so the connection fails and the error is "server not
		// found".
		SetServer(FreePort()); // nothing listens there
		BootAndUpdate();
		Assert.StartsWith("Cannot update: server not found.", Menu.updateButtonText.text);
		Assert.Equal(orange, Menu.updateButtonVisual.color);

		// The folder has no versions.json yet, so the request fails with a server error.
		StartServer(); // the folder has no versions.json: 404
		Assert.Equal("", player.Run("click UpdateButton"));
		Assert.StartsWith("Cannot update: server error.", Menu.updateButtonText.text);
		Assert.Equal(orange, Menu.updateButtonVisual.color);

		Serve("0.2.0", "0.1.0", "1.0.0", "");
		// While this file is present, the test expects the versions reply to be rejected as an
		// invalid response.
		File.WriteAllText(Path.Combine(served, "content-type"), "text/html");
		Assert.Equal("", player.Run("click UpdateButton"));
		Assert.StartsWith("Cannot update: invalid server response.", Menu.updateButtonText.text);
		Assert.Equal(orange, Menu.updateButtonVisual.color);

		File.Delete(Path.Combine(served, "content-type")); // now the versions pass, and the card list is empty
		Assert.Equal("", player.Run("click UpdateButton"));
		// Once the versions pass, the empty card list fails the update: the file and the saved
		// version stay unchanged and no alert opens.
		Assert.StartsWith("Update failed: invalid server response.", Menu.updateButtonText.text);
		Assert.Equal(Color.red, Menu.updateButtonVisual.color);
		Assert.Equal(ShippedDecks, DataFile(dir, "Decks.csv"));
		Assert.Equal("0.1.0", SaveController.LoadCardsVersion());
		Assert.DoesNotContain("Alert:", player.Screen());

		Serve("0.2.0", "0.1.0", "1.0.0", NewDecks);
		// A valid list on a later click succeeds in the same session, so a failure does not block
		// a retry.
		Assert.Equal("", player.Run("click UpdateButton"));
		Assert.StartsWith("Update ready.", Menu.updateButtonText.text);
		Assert.Equal(NewDecks, DataFile(dir, "Decks.csv"));
	}

	[Fact]
	public void YesToAutomaticUpdateUpdatesAtOnceAndAtEachStart()
	{
		Serve("0.2.0", "0.1.0", "1.0.0", NewDecks);
		StartServer();
		player.Boot(dir, 1920, 1080);
		// Confirming the first-start prompt turns on automatic update and updates at once.
		Assert.Equal("", player.Run("click AlertConfirm"));

		Assert.True(Game.gameSettings.HasFlag(GameManager.Settings.AutoUpdateData));
		Assert.Equal(NewDecks, DataFile(dir, "Decks.csv"));
		Assert.Contains("AlertText: Cards have been updated.", player.Screen());
		Assert.Equal("", player.Run("click AlertConfirm"));
		Assert.Equal("Mighty Shove", CardName(1));

		string newer = NewDecks.Replace(",Mighty Shove,", ",Mightier Shove,");
		Serve("0.3.0", "0.1.0", "1.0.0", newer);
		// With the setting saved, the next boot updates without asking and opens only the result
		// alert.
		player.Boot(dir, 1920, 1080);
		Assert.True(Game.gameSettings.HasFlag(GameManager.Settings.AutoUpdateData));
		Assert.Equal(newer, DataFile(dir, "Decks.csv"));
		Assert.Equal("0.3.0", SaveController.LoadCardsVersion());
		Assert.Contains("AlertText: Cards have been updated.", player.Screen());
		Assert.Equal("", player.Run("click AlertConfirm"));
		Assert.Equal("Mightier Shove", CardName(1));
	}
}
