/*
 * Builds the runtime card and talent objects from CSV text and keeps that text in step with a
 * remote server. Initiate starts a coroutine that writes the assigned CSV assets into a Data
 * folder when the files are absent, or reads the saved files back and rebuilds cards and talents
 * from them. UpdateData starts a second coroutine that waits for any running initiation and
 * compares dotted version strings from the server with the saved ones. It then downloads and
 * overwrites whichever files are behind, recording progress in the dataStatus flags and the
 * updateFeedback text. The downloaded text is kept in memory so RefreshData can rebuild cards and
 * talents from it once the player confirms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class CardGenerator : Singleton<CardGenerator>
{
	/// <summary>
	/// Bit flags, so several states can be set at once; the composite members let one XOR move
	/// between states. For example, with Running set, ^= ToggleFailed clears Running and sets
	/// Failed, and ^= CardUpdate turns OutdatedCards into UpdatedCards.
	/// </summary>
	[Flags]
	public enum UpdateStatus
	{
		Unchecked = 0x000,
		Running = 0x001,
		UnableToCheck = 0x002,
		UpToDate = 0x004,
		OutdatedApp = 0x008,
		OutdatedCards = 0x010,
		OutdatedTalents = 0x020,
		UpdatedCards = 0x040,
		UpdatedTalents = 0x080,
		Failed = 0x100,
		Completed = 0x200,
		TerminalFailure = 0x400,

		CardUpdate = OutdatedCards + UpdatedCards,
		TalentUpdate = OutdatedTalents + UpdatedTalents,
		ToggleFailed = Running + Failed,
		ToggleCompleted = Running + Completed,
	}
	
	/// <summary>
	/// Replaced outright, not combined, by UpdateData and by the up-to-date branches; every other
	/// change adds or toggles single flags on it.
	/// </summary>
	public UpdateStatus dataStatus = UpdateStatus.Unchecked;
	/// <summary>
	/// Player-facing status text, rewritten at each stage of the update routine.
	/// </summary>
	public string updateFeedback = "Update has not been checked.\nClick here to start a new update.";
	/// <summary>
	/// Handles of the running coroutines; each is non-null only while its routine runs, which is
	/// how Initiate and UpdateData refuse to start a second copy. Every exit path of the routines
	/// sets its handle back to null.
	/// </summary>
	private Coroutine updateOperation = null, initiateOperation = null;
	/// <summary>
	/// Set only when InitiateRoutine reaches its end without an early exit; the update routine
	/// reads it while waiting.
	/// </summary>
	private bool initiated = false;

	public TextAsset cardsData;
	public Card cardPrefab;
	private int cardCount;
	/// <summary>
	/// True when the cards header contains "total energy", which shifts every column from the sixth
	/// onwards by one; see GenerateCard.
	/// </summary>
	private bool oldVersion;
	/// <summary>
	/// Downloaded CSV text held until RefreshData turns it into new cards; talentsUpdate plays the
	/// same role for talents.
	/// </summary>
	private string cardsUpdate = "";

	public TextAsset talentsData;
	public Talent talentPrefab;
	private int talentCount;
	private string talentsUpdate = "";

	/// <summary>
	/// Does nothing if initiation is already running; otherwise starts InitiateRoutine and keeps
	/// its handle.
	/// </summary>
	public void Initiate()
	{
		if(initiateOperation != null)
			return;

		initiateOperation = StartCoroutine(InitiateRoutine());
	}

	/// <summary>
	/// Handles the cards file and then the talents file the same way; an error on the cards file
	/// stops the routine before talents are touched, and initiated stays false.
	/// </summary>
	IEnumerator InitiateRoutine()
	{
		initiated = false;

		string dataFilePath = Application.dataPath + "/Data";
		if(!Directory.Exists(dataFilePath))
			Directory.CreateDirectory(dataFilePath);

		// No saved file yet, so the asset's bytes are written out and its version recorded; cards
		// are not generated on this path.
		if(!File.Exists(dataFilePath + "/Decks.csv"))
		{
			FileStream cardsWrite = File.Create(dataFilePath + "/Decks.csv");
			if(!cardsWrite.CanWrite)
			{
				Debug.Log("Cannot create files.");
				initiateOperation = null;
				cardsWrite.Close();
				yield break;
			}

			Task cardWriteTask = cardsWrite.WriteAsync(cardsData.bytes, 0, cardsData.bytes.Length);
			// Polls the asynchronous write, resuming on a later frame until the task completes,
			// faults or is cancelled, so the main thread is not blocked. The stream is closed
			// before the result is examined, so it is closed on every outcome past this point.
			while(!cardWriteTask.IsCompleted && !cardWriteTask.IsFaulted && !cardWriteTask.IsCanceled)
				yield return cardWriteTask.AsyncState;

			cardsWrite.Close();

			if(cardWriteTask.IsCanceled)
			{
				Debug.Log("Writing cards file was canceled");
				initiateOperation = null;
				yield break;
			}

			if(cardWriteTask.IsFaulted)
			{
				Debug.Log("Writing cards file returned an error: " + cardWriteTask.Exception.Message);
				initiateOperation = null;
				yield break;
			}

			// Records a version for the data just written so the next update check has something
			// to compare against.
			SaveController.SaveCardsVersion("0.1.0");
		}
		else
		{
			// Saved file exists: the whole file is read into a buffer sized to its length, in one
			// ReadAsync call.
			FileStream cardsRead = File.OpenRead(dataFilePath + "/Decks.csv");
			byte[] rawCardsData = new byte[cardsRead.Length];

			Task cardReadTask = cardsRead.ReadAsync(rawCardsData, 0, (int)cardsRead.Length);
			while(!cardReadTask.IsCompleted && !cardReadTask.IsFaulted && !cardReadTask.IsCanceled)
				yield return cardReadTask.AsyncState;

			cardsRead.Close();

			if(cardReadTask.IsCanceled)
			{
				Debug.Log("Reading cards file was canceled");
				initiateOperation = null;
				yield break;
			}

			if(cardReadTask.IsFaulted)
			{
				Debug.Log("Reading cards file returned an error: " + cardReadTask.Exception.Message);
				initiateOperation = null;
				yield break;
			}

			// The saved text replaces the assigned asset, so from here on cards are built from the
			// file on disk.
			cardsData = new TextAsset(Encoding.UTF8.GetString(rawCardsData));

			// Cards are rebuilt from the menu scene, so any other scene is left first.
			if(Singleton<ScenesManager>.Instance.currentScene != ScenesManager.SceneTypes.Menu)
				Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);

			GenerateCards();
		}

		// Same sequence for talents, using the talents asset and GenerateTalents.
		if(!File.Exists(dataFilePath + "/Talents.csv"))
		{
			FileStream talentsWrite = File.Create(dataFilePath + "/Talents.csv");
			if(!talentsWrite.CanWrite)
			{
				Debug.Log("Cannot create files.");
				initiateOperation = null;
				talentsWrite.Close();
				yield break;
			}

			Task talentWriteTask = talentsWrite.WriteAsync(talentsData.bytes, 0, talentsData.bytes.Length);
			while(!talentWriteTask.IsCompleted && !talentWriteTask.IsFaulted && !talentWriteTask.IsCanceled)
				yield return talentWriteTask.AsyncState;

			talentsWrite.Close();

			if(talentWriteTask.IsCanceled)
			{
				Debug.Log("Writing talents file was canceled");
				initiateOperation = null;
				yield break;
			}

			if(talentWriteTask.IsFaulted)
			{
				Debug.Log("Writing talents file returned an error: " + talentWriteTask.Exception.Message);
				initiateOperation = null;
				yield break;
			}

			SaveController.SaveTalentsVersion("0.1.0");
		}
		else
		{
			FileStream talentsRead = File.OpenRead(dataFilePath + "/Talents.csv");
			byte[] rawTalentsData = new byte[talentsRead.Length];

			Task talentReadTask = talentsRead.ReadAsync(rawTalentsData, 0, (int)talentsRead.Length);
			while(!talentReadTask.IsCompleted && !talentReadTask.IsFaulted && !talentReadTask.IsCanceled)
				yield return talentReadTask.AsyncState;

			talentsRead.Close();

			if(talentReadTask.IsCanceled)
			{
				Debug.Log("Reading talents file was canceled");
				initiateOperation = null;
				yield break;
			}

			if(talentReadTask.IsFaulted)
			{
				Debug.Log("Reading talents file returned an error: " + talentReadTask.Exception.Message);
				initiateOperation = null;
				yield break;
			}

			talentsData = new TextAsset(Encoding.UTF8.GetString(rawTalentsData));

			if(Singleton<ScenesManager>.Instance.currentScene != ScenesManager.SceneTypes.Menu)
				Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);

			GenerateTalents();
		}

		// Reached only when both files were handled without an error; clearing the handle lets
		// Initiate start again.
		initiateOperation = null;
		initiated = true;
	}
	
	/// <summary>
	/// Rebuilds every card from cardsData: existing cards go back to the deck and are destroyed,
	/// and the manager's pool and deck lists are emptied before one card is created per data row.
	/// </summary>
	public void GenerateCards()
	{
		CardManager.ReturnCardsToDeck(false);

		// The true argument includes inactive cards, so hidden cards are destroyed too.
		Card[] card = Singleton<GameManager>.Instance.cards.GetComponentsInChildren<Card>(true);
		foreach(Card a in card)
			Destroy(a.gameObject);

		CardManager.pool.Clear();
		CardManager.deck.Clear();

		string[] lines = cardsData.text.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
		oldVersion = Regex.Match(lines[0], @"total\s*energy", RegexOptions.IgnoreCase).Success;

		// Counts rows without the header; since blank lines were removed above, this equals the
		// number of cards generated.
		cardCount = lines.Length - 1;
		CardManager.totalCards = cardCount;

		// The \r is stripped so files saved with Windows line endings do not leave it on the last
		// column, the image name.
		for (int i = 1; i < lines.Length; i++)
			GenerateCard (lines [i].Replace("\r", ""));

		// Frees assets, such as card sprites, that the destroyed cards no longer reference.
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Rebuilds all talents from talentsData, replacing GameManager's allTalents array and its list
	/// of spectra start IDs.
	/// </summary>
	public void GenerateTalents()
	{
		foreach(Talent a in Singleton<GameManager>.Instance.allTalents)
			Destroy(a.gameObject);

		List<Talent> talents = new List<Talent>();
		Singleton<GameManager>.Instance.spectraIDs.Clear();

		// Unlike cards, empty lines are kept and \r is not removed; a line that does not match the
		// talent pattern is logged and skipped rather than stopping the load.
		string[] lines = talentsData.text.Split("\n"[0]);

		// Counts every line after the header, including lines that fail to parse.
		talentCount = lines.Length - 1;

		for(int i = 1; i < lines.Length; i++)
		{
			Talent t = GenerateTalent(lines[i]);

			if(t != null)
			{
				// Talents start inactive; only those that parsed are kept.
				t.gameObject.SetActive(false);
				talents.Add(t);
			}
			else
				Debug.Log("Unable to load talent from line #" + i + ". Line reads: " + lines[i]);
		}

		Singleton<GameManager>.Instance.allTalents = talents.ToArray();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Builds one card from a comma-separated row and adds it to CardManager.pool. Columns are ID,
	/// physical, social, mental, magical, then value, name, boss flag and image name; in the old
	/// layout one extra column sits before value and is skipped.
	/// </summary>
	Card GenerateCard(string cardLine) 
	{
		// Split on commas with no quote handling, so a comma inside a field shifts the later
		// columns.
		string[] cardInfo = cardLine.Split(","[0]);

		// oldVer is the column offset: 0 for the current layout, 1 for the old one. Example: with
		// oldVer 1, value comes from column 6, name from 7, boss from 8 and image from 9, and
		// column 5 is never read.
		int i_ID, i_Physical, i_Social, i_Mental, i_Magical, i_Value, oldVer = oldVersion ? 1 : 0;
		string s_cardName;
		bool b_Boss;

		// Any field that is not an integer becomes 0 instead of failing the row.
		if(!int.TryParse(cardInfo[0], out i_ID))
			i_ID = 0;
		if(!int.TryParse(cardInfo[1], out i_Physical))
			i_Physical = 0;
		if(!int.TryParse(cardInfo[2], out i_Social))
			i_Social = 0;
		if(!int.TryParse(cardInfo[3], out i_Mental))
			i_Mental = 0;
		if(!int.TryParse(cardInfo[4], out i_Magical))
			i_Magical = 0;
		if(!int.TryParse(cardInfo[5 + oldVer], out i_Value))
			i_Value = 0;

		s_cardName = cardInfo[6 + oldVer];
		// Only the exact text TRUE marks a boss card; "true" or "TRUE " do not.
		b_Boss = cardInfo[7 + oldVer] == "TRUE";

		string cardImg = cardInfo[8 + oldVer];
		// The image name is looked up under the CardImages path inside Resources.
		Sprite cardImage = Resources.Load<Sprite>("CardImages/" + cardImg);

		Card g = Instantiate<Card>(cardPrefab, Singleton<GameManager>.Instance.cards.transform);
		g.name = s_cardName;
		// The game object keeps the raw name, while the displayed name falls back to a placeholder
		// when the column is empty.
		if(s_cardName == "")
			s_cardName = "[Nameless]";
		g.cardName = s_cardName;
		g.physical = i_Physical;
		g.social = i_Social;
		g.mental = i_Mental;
		g.magical = i_Magical;
		g.value = i_Value;
		g.isBossCard = b_Boss;
		g.id = i_ID;
		g.cardImage = cardImage;
		// Without its artwork the card shows the card back, and the stats bar is switched on only
		// in this case.
		if(cardImage == null)
		{
			g.cardImage = Resources.Load<Sprite>("CardImages/cardback");
			g.ToggleStatsBar(true);
			Debug.Log("Could not load card image with name '" + cardImg + "'");
		}
		else
			g.ToggleStatsBar(false);
		g.UpdateDisplay();
		g.Turn (false);
		g.ToggleShowHide (true);
		g.transform.position = Vector3.zero;

		CardManager.pool.Add(g);
		return g;
	}

	/// <summary>
	/// Parses one talent row with a case-insensitive pattern in which every field may be wrapped in
	/// double quotes: id, title, tree, type, image path, then any number of connections written as
	/// a letter S, O or C followed by a number. Returns null when the row does not match.
	/// </summary>
	Talent GenerateTalent(string talentLine)
	{
		Match talentMatch = Regex.Match(talentLine, @"""?(?<id>[0-9]+)""?,""?(?<title>[a-z0-9-,:?!+' ]+)""?,""?(?<tree>[a-z:]*)""?,""?(?<type>[0-9]+)""?,""?(?<image>[a-z_/]+)""?,""?(?:(?<connection>[SOC][0-9]+),?)*""?", RegexOptions.IgnoreCase);

		if(talentMatch.Success)
		{
			Talent t = Instantiate<Talent>(talentPrefab, Singleton<GameManager>.Instance.transform);
			// TryParse writes straight into t.id; on failure it is 0.
			int.TryParse(talentMatch.Groups["id"].Captures[0].Value, out t.id);
			t.title = talentMatch.Groups["title"].Captures[0].Value;
			t.name = "Talent \"" + t.title + "\"";
			t.talentTreeName = talentMatch.Groups["tree"].Captures[0].Value;
			int type = 0;
			int.TryParse(talentMatch.Groups["type"].Captures[0].Value, out type);
			// The numeric type column is cast to the flags enum, and a talent carrying
			// SpectraStartNode has its ID added to GameManager's spectra list.
			t.type = (Talent.TalentType)type;
			if(t.type.HasFlag(Talent.TalentType.SpectraStartNode))
				Singleton<GameManager>.Instance.spectraIDs.Add(t.id);

			string img = talentMatch.Groups["image"].Captures[0].Value;
			// The image column is a path under Resources; the AptitudeNode image also switches on
			// highTitleDisplay.
			Sprite nodeImage = Resources.Load<Sprite>(img);
			if(nodeImage)
			{
				t.nodeImage.sprite = nodeImage;
				if(img == "TalentNodes/AptitudeNode")
					t.highTitleDisplay = true;
			}
			else
				Debug.Log("Unable to find image for talent \"" + t.title + "\" with resource \"" + img + "\"");

			List<int> simples = new List<int>(), ows = new List<int>(), choices = new List<int>();
			// Each connection capture is sorted by its letter into simple, one-way or choice
			// lists. Example: S3,O4,C5 gives simples [3], oneWay [4] and choices [5].
			foreach(Capture con in talentMatch.Groups["connection"].Captures)
			{
				int conId = 0;
				// Substring(1) drops the letter; the rest is the target talent ID, or 0 if it does
				// not parse.
				int.TryParse(con.Value.Substring(1), out conId);
				switch(con.Value[0])
				{
					case 'S':
					case 's':
						simples.Add(conId);
						break;
					case 'O':
					case 'o':
						ows.Add(conId);
						break;
					case 'C':
					case 'c':
						choices.Add(conId);
						break;
					default:
						simples.Add(conId);
						break;
				}
			}

			t.simpleConnections = simples.ToArray();
			t.oneWayConnections = ows.ToArray();
			t.choiceConnections = choices.ToArray();

			// Called after all fields, including the connection arrays, are assigned.
			t.ValuesChanged();
			return t;
		}
		return null;
	}
	
	/// <summary>
	/// Returns if an update is already running; otherwise replaces any previous status with Running
	/// alone, so flags from an earlier run do not carry into this one.
	/// </summary>
	public void UpdateData()
	{
		if(updateOperation != null)
			return;

		dataStatus = UpdateStatus.Running;
		updateOperation = StartCoroutine(UpdateDataRoutine());
	}

	/// <summary>
	/// Runs the whole update: version check, optional downloads of cards and talents, then a prompt
	/// to refresh. Every early exit sets updateFeedback, adjusts dataStatus and clears
	/// updateOperation so UpdateData can be called again.
	/// </summary>
	IEnumerator UpdateDataRoutine()
	{
		Debug.Log("Starting Update");
		updateFeedback = "Waiting for initiation to complete.";
		const string versionsUrl = "https://game.example/updaterequest/versions";
		const string cardsUrl = "https://game.example/updaterequest/cards";
		const string talentsUrl = "https://game.example/updaterequest/talents";

		// Waits only while an initiation is in progress; if none was started, the update proceeds
		// at once.
		while(!initiated && initiateOperation != null)
			yield return null;

		updateFeedback = "Updating...\nChecking local version.";

		VersionsData localVersions = new VersionsData();
		localVersions.AppVersion = Application.version;
		// Local data versions come from what InitiateRoutine or an earlier update saved.
		localVersions.CardsVersion = SaveController.LoadCardsVersion();
		localVersions.TalentsVersion = SaveController.LoadTalentsVersion();

		updateFeedback = "Updating...\nConnecting to server.";
		UnityWebRequest versionsRequest = UnityWebRequest.Get(versionsUrl);
		// Timeout is in seconds.
		versionsRequest.timeout = 45;
		yield return versionsRequest.SendWebRequest();

		// Failures before any download leave only UnableToCheck set, dropping Running.
		if(versionsRequest.isNetworkError)
		{
			Debug.Log("Unable to establish network connection.");
			updateFeedback = "Cannot update: server not found.\nClick here to try again.";
			dataStatus = UpdateStatus.UnableToCheck;
			updateOperation = null;
			yield break;
		}

		if(versionsRequest.isHttpError)
		{
			Debug.Log("Server error " + versionsRequest.responseCode + ".");
			updateFeedback = "Cannot update: server error.\nClick here to try again.";
			dataStatus = UpdateStatus.UnableToCheck;
			updateOperation = null;
			yield break;
		}

		if(versionsRequest.downloadHandler == null)
		{
			Debug.Log("No valid response from server.");
			updateFeedback = "Cannot update: invalid server response.\nClick here to try again.";
			dataStatus = UpdateStatus.UnableToCheck;
			updateOperation = null;
			yield break;
		}

		// The header must be exactly application/json, case aside; a value with a charset suffix
		// is rejected.
		if(versionsRequest.GetResponseHeader("Content-type").ToLower() != "application/json")
		{
			Debug.Log("Server returned wrong content type: " + versionsRequest.GetResponseHeader("Content-type") + ".");
			updateFeedback = "Cannot update: invalid server response.\nClick here to try again.";
			dataStatus = UpdateStatus.UnableToCheck;
			updateOperation = null;
			yield break;
		}

		string rawVersionsData = versionsRequest.downloadHandler.text;
		// JsonUtility fills VersionsData by matching JSON keys to its field names.
		VersionsData serverVersions = JsonUtility.FromJson<VersionsData>(rawVersionsData);
		versionsRequest.Dispose();

		updateFeedback = "Updating...";

		//check what we need to update
		//check cards version
		string[] localDigits = localVersions.CardsVersion.Split("."[0]);
		string[] remoteDigits = serverVersions.CardsVersion.Split("."[0]);
		// Each dotted version is turned into integers, a part that is not a number counting as 0.
		// Parts are then compared left to right and the first difference decides.
		int[] locals = new int[localDigits.Length];
		for(int i = 0; i < locals.Length; i++)
			int.TryParse(localDigits[i], out locals[i]);
		int[] remotes = new int[remoteDigits.Length];
		for(int i = 0; i < remotes.Length; i++)
			int.TryParse(remoteDigits[i], out remotes[i]);

		// Only the parts both versions have are compared. Example: local 1.2 against server 1.10
		// gives [1,2] and [1,10]; 2 < 10 marks the cards outdated. Local 1.2 against server 1.2.1
		// compares two equal parts and counts as current.
		int comparisonCapacity = locals.Length < remotes.Length ? locals.Length : remotes.Length;
		for(int i = 0; i < comparisonCapacity; i++)
		{
			if(locals[i] < remotes[i])
			{
				//can update
				dataStatus |= UpdateStatus.OutdatedCards;
				updateFeedback += "\nUpdating cards from v" + localVersions.CardsVersion + " to v" + serverVersions.CardsVersion + ".";
				break;
			}
			if(locals[i] > remotes[i])
			{
				//do not update
				break;
			}
		}

		//check talents version
		localDigits = localVersions.TalentsVersion.Split("."[0]);
		// Same comparison for the talents version.
		remoteDigits = serverVersions.TalentsVersion.Split("."[0]);
		locals = new int[localDigits.Length];
		for(int i = 0; i < locals.Length; i++)
			int.TryParse(localDigits[i], out locals[i]);
		remotes = new int[remoteDigits.Length];
		for(int i = 0; i < remotes.Length; i++)
			int.TryParse(remoteDigits[i], out remotes[i]);

		comparisonCapacity = locals.Length < remotes.Length ? locals.Length : remotes.Length;
		for(int i = 0; i < comparisonCapacity; i++)
		{
			if(locals[i] < remotes[i])
			{
				//can update
				dataStatus |= UpdateStatus.OutdatedTalents;
				updateFeedback += "\nUpdating talents from v" + localVersions.TalentsVersion + " to v" + serverVersions.TalentsVersion + ".";
				break;
			}
			if(locals[i] > remotes[i])
			{
				//do not update
				break;
			}
		}

		//prepare for final update, or check if app needs update
		//check app version
		localDigits = localVersions.AppVersion.Split("."[0]);
		// Same comparison for the app version from Application.version; a newer server app
		// replaces the feedback text instead of appending to it.
		remoteDigits = serverVersions.AppVersion.Split("."[0]);
		locals = new int[localDigits.Length];
		for(int i = 0; i < locals.Length; i++)
			int.TryParse(localDigits[i], out locals[i]);
		remotes = new int[remoteDigits.Length];
		for(int i = 0; i < remotes.Length; i++)
			int.TryParse(remoteDigits[i], out remotes[i]);

		comparisonCapacity = locals.Length < remotes.Length ? locals.Length : remotes.Length;
		for(int i = 0; i < comparisonCapacity; i++)
		{
			if(locals[i] < remotes[i])
			{
				//can update
				dataStatus |= UpdateStatus.OutdatedApp;
				updateFeedback = "Cannot update: Outdated app version.";
				break;
			}
			if(locals[i] > remotes[i])
			{
				//do not update
				break;
			}
		}

		//if app outdated give the option to download the latest version
		if(dataStatus.HasFlag(UpdateStatus.OutdatedApp))
		{
			// An outdated app blocks both data downloads; the player gets a confirmation offering
			// the download page.
			updateFeedback = "Please download new version.";
			Singleton<GameManager>.Instance.ShowConfirmation("A newer version of the app is available. Check https://game.example/ for more info.", delegate
			{
				Application.OpenURL("https://game.example/downloads");
			}, "Download new version", "Continue on version " + localVersions.AppVersion);

			//cancel all updating
			dataStatus ^= UpdateStatus.ToggleCompleted;
			updateOperation = null;
			yield break;
		}

		//if outdated cards, write new cards file
		if(dataStatus.HasFlag(UpdateStatus.OutdatedCards))
		{
			Debug.Log("Update: Updating cards.");
			updateFeedback = "Updating...\nDowloading new card list.";

			// Cards download. Each failure below clears Running and sets Failed with one XOR, e.g.
			// 0x011 (Running|OutdatedCards) becomes 0x110.
			UnityWebRequest cardsRequest = UnityWebRequest.Get(cardsUrl);
			yield return cardsRequest.SendWebRequest();

			if(cardsRequest.isNetworkError)
			{
				Debug.Log("Unable to establish network connection.");
				updateFeedback = "Update failed: server not found.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			if(cardsRequest.isHttpError)
			{
				Debug.Log("Server error " + cardsRequest.responseCode + ".");
				updateFeedback = "Update failed: server error.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}

			if(cardsRequest.downloadHandler == null)
			{
				Debug.Log("No valid response from server.");
				updateFeedback = "Update failed: invalid server response.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}

			// An empty body counts as a failed update, so the saved file is not overwritten with
			// nothing.
			if(cardsRequest.downloadHandler.text == "")
			{
				Debug.Log("Cards file from server is empty.");
				updateFeedback = "Update failed: invalid server response.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}

			// Kept in memory for RefreshData; the file written below uses the raw downloaded
			// bytes.
			cardsUpdate = cardsRequest.downloadHandler.text;
			updateFeedback = "Updating...\nReplacing old card list.";

			string filePath = Application.dataPath + "/Data/Decks.csv";
			// The saved file must already exist, as InitiateRoutine creates it; its absence also
			// sets TerminalFailure.
			if(!File.Exists(filePath))
			{
				Debug.Log("Missing cards file.");
				updateFeedback = "Update failed: missing files.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				dataStatus |= UpdateStatus.TerminalFailure;
				updateOperation = null;
				yield break;
			}

			// File.Create truncates the existing file before writing.
			FileStream fileWrite = File.Create(filePath);
			if(!fileWrite.CanWrite)
			{
				Debug.Log("Cannot overwrite cards file.");
				updateFeedback = "Update failed: cards file locked.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				fileWrite.Close();
				yield break;
			}

			Task writeTask = fileWrite.WriteAsync(cardsRequest.downloadHandler.data, 0, cardsRequest.downloadHandler.data.Length);
			while(!writeTask.IsCompleted && !writeTask.IsFaulted && !writeTask.IsCanceled)
				yield return writeTask.AsyncState;

			fileWrite.Close();

			if(writeTask.IsCanceled)
			{
				Debug.Log("Writing cards file was canceled");
				updateFeedback = "Update canceled.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}

			if(writeTask.IsFaulted)
			{
				Debug.Log("Writing cards file returned an error: " + writeTask.Exception.Message);
				updateFeedback = "Update failed: file writing error.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}

			// Success: one XOR clears OutdatedCards and sets UpdatedCards, and the server's
			// version is saved as the local one.
			dataStatus ^= UpdateStatus.CardUpdate;
			SaveController.SaveCardsVersion(serverVersions.CardsVersion);

			cardsRequest = null;
			fileWrite = null;
			writeTask = null;
		}

		//if outdated talents, write new talents file
		if(dataStatus.HasFlag(UpdateStatus.OutdatedTalents))
		{
			// Talents are handled exactly like cards, after the cards step when both are outdated.
			Debug.Log("Update: Updating talents.");
			updateFeedback = "Updating...\nDownloading new talents list.";
			
			UnityWebRequest talentsRequest = UnityWebRequest.Get(talentsUrl);
			yield return talentsRequest.SendWebRequest();

			if(talentsRequest.isNetworkError)
			{
				Debug.Log("Unable to establish network connection.");
				updateFeedback = "Update failed: server not found.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			if(talentsRequest.isHttpError)
			{
				Debug.Log("Server error " + talentsRequest.responseCode + ".");
				updateFeedback = "Update failed: server error.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			if(talentsRequest.downloadHandler == null)
			{
				Debug.Log("No valid response from server.");
				updateFeedback = "Update failed: invalid server response.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			if(talentsRequest.downloadHandler.text == "")
			{
				Debug.Log("Talents file from server is empty.");
				updateFeedback = "Update failed: invalid server response.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			talentsUpdate = talentsRequest.downloadHandler.text;
			updateFeedback = "Updating...\nReplacing old talents list.";
			
			string filePath = Application.dataPath + "/Data/Talents.csv";
			if(!File.Exists(filePath))
			{
				Debug.Log("Missing talents file.");
				updateFeedback = "Update failed: missing files.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				dataStatus |= UpdateStatus.TerminalFailure;
				updateOperation = null;
				yield break;
			}
			
			FileStream fileWrite = File.Create(filePath);
			if(!fileWrite.CanWrite)
			{
				Debug.Log("Cannot overwrite talents file.");
				updateFeedback = "Update failed: talents file locked.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				fileWrite.Close();
				yield break;
			}
			
			Task writeTask = fileWrite.WriteAsync(talentsRequest.downloadHandler.data, 0, talentsRequest.downloadHandler.data.Length);
			while(!writeTask.IsCompleted && !writeTask.IsFaulted && !writeTask.IsCanceled)
				yield return writeTask.AsyncState;
			
			fileWrite.Close();
			
			if(writeTask.IsCanceled)
			{
				Debug.Log("Writing talents file was canceled");
				updateFeedback = "Update canceled.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			if(writeTask.IsFaulted)
			{
				Debug.Log("Writing talents file returned an error: " + writeTask.Exception.Message);
				updateFeedback = "Update failed: file writing error.\nClick here to try again.";
				dataStatus ^= UpdateStatus.ToggleFailed;
				updateOperation = null;
				yield break;
			}
			
			// Same success transition for talents.
			dataStatus ^= UpdateStatus.TalentUpdate;
			SaveController.SaveTalentsVersion(serverVersions.TalentsVersion);
			
			talentsRequest = null;
			fileWrite = null;
			writeTask = null;
		}

		// No Updated flag means nothing was behind; the status is reset to UpToDate plus
		// Completed.
		if(!dataStatus.HasFlag(UpdateStatus.UpdatedCards) && !dataStatus.HasFlag(UpdateStatus.UpdatedTalents))
		{
			Debug.Log("Update: Everything up to date.");
			updateFeedback = "Everything up to date.\nClick here to check again.";
			dataStatus = UpdateStatus.UpToDate | UpdateStatus.Completed;
		}
		else
		{
			Debug.Log("Update: Files updated, require refresh.");
			updateFeedback = "Update ready.\nClick here to complete.";
			// Clears Running and sets Completed alongside the Updated flags. Example: after a
			// cards-only update, 0x041 becomes 0x240, which RefreshData accepts.
			dataStatus ^= UpdateStatus.ToggleCompleted;

			// Builds the message from the flags: "Cards", "Talents", or "Cards and Talents" when
			// both Updated flags are set. Choosing to refresh calls RefreshData.
			Singleton<GameManager>.Instance.ShowConfirmation((dataStatus.HasFlag(UpdateStatus.UpdatedCards) ? "Cards" : "")
				+ (dataStatus.HasFlag(UpdateStatus.UpdatedCards | UpdateStatus.UpdatedTalents) ? " and " : "")
				+ (dataStatus.HasFlag(UpdateStatus.UpdatedTalents) ? "Talents" : "")
				+ " have been updated.\nThey need to be refreshed (this will send you back to menu).", delegate
				{
					RefreshData();
				}, "Refresh now", "Next startup");
		}

		updateOperation = null;
	}

	void ConfirmRefresh()
	{
		RefreshData();
	}

	/// <summary>
	/// Applies downloaded data: needs Completed together with at least one Updated flag, returns to
	/// the menu scene, rebuilds whichever data was updated from the text kept in memory, and resets
	/// the status to UpToDate plus Completed. Otherwise does nothing.
	/// </summary>
	public void RefreshData()
	{
		// HasFlag with a combined value needs every bit in it, so each test requires both the
		// Updated flag and Completed.
		if(dataStatus.HasFlag(UpdateStatus.UpdatedCards | UpdateStatus.Completed) || dataStatus.HasFlag(UpdateStatus.UpdatedTalents | UpdateStatus.Completed))
		{
			if(Singleton<ScenesManager>.Instance.currentScene != ScenesManager.SceneTypes.Menu)
				Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);

			if(dataStatus.HasFlag(UpdateStatus.UpdatedCards))
			{
				cardsData = new TextAsset(cardsUpdate);
				GenerateCards();
			}

			if(dataStatus.HasFlag(UpdateStatus.UpdatedTalents))
			{
				talentsData = new TextAsset(talentsUpdate);
				GenerateTalents();
			}

			Debug.Log("Update: Data refreshed, everything up to date.");
			updateFeedback = "Everything up to date.\nClick here to check again.";
			dataStatus = UpdateStatus.UpToDate | UpdateStatus.Completed;
		}
	}

	/// <summary>
	/// Shape of the server's version response, also used to hold the local versions.
	/// </summary>
	[Serializable]
	public struct VersionsData
	{
		public string CardsVersion;
		public string TalentsVersion;
		public string AppVersion;
	}
}
