/*
 * Runs the game as a singleton. At Start it generates cards and talents, loads settings and save
 * slots, sorts the sound clips and opens the menu scene. ChangeState stores a new IState and shows
 * the loading screen. Update later calls Enter once ScenesManager has finished loading, refreshes
 * the canvas and fades the loading screen out, and calls DoUpdate on every frame. CheckCanvasSize
 * picks the horizontal, vertical or square CanvasPositioner from the screen's aspect ratio and the
 * window flags in gameSettings. Avatar data, the alert and confirmation window, the undo memory
 * and sound playback are also held here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class GameManager : Singleton<GameManager>
{
	[Header("Containers")]
	public GameObject cards;

	public Camera mainCamera;
	public AudioListener audioListener;
	public AudioSource channel1;
	public AudioSource channel2;

	public CanvasPositioner canvasH;
	public CanvasPositioner canvasV;
	public CanvasPositioner canvasS;

	public CardsScaler cardsScaler;

	public GameObject loadingScreen;
	[HideInInspector] public bool isLoading = false;

	public Settings gameSettings;

	[HeaderAttribute("Direct References")]
	public TextAsset defaultDeck;

	public GameObject alertWindow;
	public Text alertWindowText;
	public GameObject alertWindowControl;
	public Text alertBackButtonText;
	public GameObject alertConfirmControl;
	public Button alertConfirmButton;
	public Text alertCancelButtonText;
	public Talent[] allTalents; // assigned by the cardgenerator script
	public List<int> activeSaveSlots;

	/// <summary>
	/// Values are bit flags and combine. For example, NoHorizontalScreen | NoSquareScreen is 5.
	/// </summary>
	[Flags]
	public enum Settings { Default = 0, NoHorizontalScreen = 1, NoVerticalScreen = 2, NoSquareScreen = 4, DontEnforceRules = 8, AntiAliasing = 16, AutoUpdateData = 32, MuteSounds = 64 }

	[Tooltip("The time (in seconds) the loading screen should take before fading completely.")] public float loadingScreenFadeTime = 1f;
	[SerializeField] public enum DefaultSounds { ButtonPress, Warning, CardPress, CardMoveSingle, CardMoveMultiple, SaveAvatar, LoadAvatar, ChangeScene, Shuffle, TalentPurchase, TalentSell, TalentPress, AptitudePressUp, AptitudePressDown, Undo}

	/// <summary>
	/// Starting volume applied whenever a scroll sound begins.
	/// </summary>
	public float scrollVolume = 1;
	[Serializable] public struct StoredSound
    {
		public AudioClip clip;
		public DefaultSounds use;
	}
	public StoredSound[] storedSounds;
	/// <summary>
	/// Indexed by (int)DefaultSounds and built in Start. lastPlayedSounds runs parallel to it, with
	/// -1 meaning nothing has played yet.
	/// </summary>
	List<List<AudioClip>> sortedSounds;
	List<int> lastPlayedSounds;

	public List<int> spectraIDs;

	[HideInInspector] public static IState GameState;

	[HideInInspector] public bool classCaptain = false;
	[HideInInspector] public bool classDetective = false;
	[HideInInspector] public bool classScholar = false;
	[HideInInspector] public bool classTactician = false;
	[HideInInspector] public bool classAthlete = false;
	[HideInInspector] public bool classAdventurer = false;
	[HideInInspector] public bool classDiplomat = false;

	[HideInInspector] public string avatarName = "";
	[HideInInspector] public string firstClass = "";
	[HideInInspector] public List<Talent> avatarTalents = new List<Talent>();
	[HideInInspector] public int aptitudePhysical = 1;
	[HideInInspector] public int aptitudeSocial = 1;
	[HideInInspector] public int aptitudeMental = 1;
	[HideInInspector] public int aptitudeMagical = 1;
	[HideInInspector] public int aptitudeWealth = 1;
	[HideInInspector] public int aptitudePointsPool = 3;
	[HideInInspector] public int maxCardValue = 35;
	[HideInInspector] public int bosscardsAllowed = 1;

	/// <summary>
	/// Newest action first, because entries are inserted at index 0.
	/// </summary>
	public static List<PerformedAction> actionMemory = new List<PerformedAction>();


	/// <summary>
	/// Screen size seen on the previous frame, used to detect resizes.
	/// </summary>
	private Vector2 lastResolution;

	private void Start()
	{
		//setup
		spectraIDs = new List<int>();

		Singleton<CardGenerator>.Instance.Initiate();
		Singleton<CardGenerator>.Instance.GenerateCards();
		Singleton<CardGenerator>.Instance.GenerateTalents();
		// CheckCanvasSize and the antialiasing choice below read gameSettings, so they run after
		// these loads.
		SaveController.LoadGameSettings();
		SaveController.LoadActiveSlots();
		
		// Seeded here so the first Update does not count as a resize.
		lastResolution = new Vector2(Screen.width, Screen.height);
		
		CheckCanvasSize();

		//main menu setup
		alertWindow.SetActive(false);

		//Camera
		var postLayer = mainCamera.GetComponent<PostProcessLayer>();
		if (Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.AntiAliasing))
		{
			postLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
		}
		else
		{
			postLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
		}

		//preparation of sounds
		sortedSounds = new List<List<AudioClip>>();
		lastPlayedSounds = new List<int>();
		foreach(StoredSound bite in storedSounds)
        {
			// Grows the lists until this sound's index exists. The first clip tagged Shuffle (8)
			// creates lists 0 through 8, and any type with no clips keeps an empty list.
			while (sortedSounds.Count <= (int)bite.use)
			{
				sortedSounds.Add(new List<AudioClip>());
				lastPlayedSounds.Add(-1);
            }
			sortedSounds[(int)bite.use].Add(bite.clip);
        }

		Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);
	}

	/// <summary>
	/// Enter is not called here. Update calls it once scene loading has finished.
	/// </summary>
	public static void ChangeState(IState newState)
	{
		GameState = newState;
		Singleton<GameManager>.Instance.isLoading = true;
		Singleton<GameManager>.Instance.ToggleLoadingScreen(true);
	}

	void Update()
    {
		
		// isLoading is flipped to false in the same step, so Enter runs only once per ChangeState.
		if(isLoading && !Singleton<ScenesManager>.Instance.IsLoading() && GameState != null)
		{
			Debug.Log("Done loading " + GameState.GetType());
			isLoading = !isLoading;
			GameState.Enter();
			CheckCanvasSize();
			StartCoroutine(DelayCanvasReveal(0.2f));
		}
		if (GameState != null)
		{
			GameState.DoUpdate();
		}

		// A resize triggers a check right away and sets the timer to 59.5. A second check then
		// follows about half a second later, on top of the regular check every 60 seconds.
		if(lastResolution != new Vector2(Screen.width, Screen.height))
        {
			CheckCanvasSize();
			resolutionTimer = 59.5f;
        }
		resolutionTimer += Time.deltaTime;
		if(resolutionTimer > 60)
        {
			CheckCanvasSize();
			resolutionTimer = 0;
        }
		lastResolution = new Vector2(Screen.width, Screen.height);
	}

	/// <summary>
	/// Seconds since the last periodic canvas check.
	/// </summary>
	private float resolutionTimer = 0;

	// resizes all cards and setting the right canvas to adjust to current screen
	private void SetActiveCanvas(CanvasPositioner cPos, float newRatio)
    {
		// Only the chosen canvas stays active.
		canvasH.gameObject.SetActive(false);
		canvasV.gameObject.SetActive(false);
		canvasS.gameObject.SetActive(false);

		cPos.gameObject.SetActive(true);
        cPos.ReCheck(newRatio);
		cardsScaler.ReCheck(newRatio, cPos);
		// With no state yet, a coroutine polls every 0.1 seconds until one is set, then positions
		// objects on the active canvas.
		if(GameState != null) GameState.PositionObjects(cPos);
		else
		{
			StartCoroutine(DelayedPositionGameState(0.1f));
		}
	}
	private IEnumerator DelayedPositionGameState(float waitingTime)
	{
		while (GameState == null)
		{
			yield return new WaitForSeconds(waitingTime);
		}
		// Falls back to canvasS when neither the horizontal nor the vertical canvas is active.
		var usedCanvas = canvasS;
		if (canvasH.gameObject.activeSelf)
        {
			usedCanvas = canvasH;
		}
		if (canvasV.gameObject.activeSelf)
		{
			usedCanvas = canvasV;
		}
		GameState.PositionObjects(usedCanvas);
	}

	private IEnumerator DelayCanvasReveal(float waitingTime)
	{
		yield return new WaitForSeconds(waitingTime);
		CheckCanvasSize();
		ToggleLoadingScreen(false);
	}

	public void ToggleLoadingScreen(bool on)
	{
		// Turning the screen off fades it out. Turning it on resets alpha to 1 first, since an
		// earlier fade leaves it at 0.
		if (!on)
		{
			StartCoroutine(fadeLoadingScreen(1, 0, loadingScreenFadeTime, loadingScreen.GetComponent<CanvasGroup>()));
			return;
        }
		loadingScreen.GetComponent<CanvasGroup>().alpha = 1;
		loadingScreen.SetActive(on);
	}
	public void ToggleLoadingScreen()
	{
		ToggleLoadingScreen(!loadingScreen.activeSelf);
	}
	public void ToggleLoadingScreen(float delay)
	{
		// Invoke by name calls the parameterless overload after the delay, which flips whatever
		// state the screen is in at that moment.
		Invoke("ToggleLoadingScreen", delay);
	}

	IEnumerator fadeLoadingScreen(float from, float to, float duration, CanvasGroup screenToFade)
	{
		// The fade does not start until scene loading is finished. Lerp clamps once elapsed time
		// passes duration. The object is deactivated at the end whatever the target alpha is.
		while (Singleton<ScenesManager>.Instance.IsLoading())
		{
			yield return null;
        }
		float elapsedTime = 0f;
		while (elapsedTime <= duration)
		{
			elapsedTime += Time.deltaTime;
			screenToFade.alpha = Mathf.Lerp(from, to, (elapsedTime / duration));
			yield return null;
		}
		screenToFade.alpha = to;
		screenToFade.gameObject.SetActive(false);
    }

	public void CheckCanvasSize()
    {
		// Example: 1920×1080 gives about 1.78.
		var ratio = (float)Screen.width / (float)Screen.height;

		// Only the three window bits are compared. Any other combination, including none or all
		// three, goes to the default case.
		switch (GetWindowSetting())
        {
			case Settings.NoHorizontalScreen | Settings.NoSquareScreen:
				SetActiveCanvas(canvasV, ratio);
				return;
			case Settings.NoHorizontalScreen | Settings.NoVerticalScreen:
				SetActiveCanvas(canvasS, ratio);
				return;
			case Settings.NoVerticalScreen | Settings.NoSquareScreen:
				SetActiveCanvas(canvasH, ratio);
                return;
			case (Settings.NoSquareScreen):
				{
					// With only square forbidden, a ratio of exactly 1.0 chooses the vertical
					// canvas.
					if (ratio > 1.0f)
					{
						SetActiveCanvas(canvasH, ratio);
						return;
					}
					SetActiveCanvas(canvasV, ratio);
					return;
				}
			default:
				{
					var hRatio = canvasH.ratio;
					var vRatio = canvasV.ratio;
					var sRatio = canvasS.ratio;
					// The thresholds are midpoints between canvas ratios. If canvasH.ratio were
					// 1.78 and canvasS.ratio 1.0, any screen above 1.39 would get the horizontal
					// canvas. When both other canvases are forbidden, the square canvas is used.
					if (ratio > (hRatio + sRatio) * .5 && !gameSettings.HasFlag(Settings.NoHorizontalScreen))
					{
						SetActiveCanvas(canvasH, ratio);
						return;
					}
					else if (ratio < (vRatio + sRatio) * .5 && !gameSettings.HasFlag(Settings.NoVerticalScreen))
					{
						SetActiveCanvas(canvasV, ratio);
						return;
					}
					else
					{
						SetActiveCanvas(canvasS, ratio);
						return;
					}
				}
				
		}
	}
	public void ExitGame()
    {
		Debug.Log("Saving & Quitting.");
		SaveController.Save();
		Application.Quit();
    }

	public void ToggleInstructions(GameObject ins, bool on)
	{
		ins.SetActive(on);
	}

	public void ShowAlert(string alertMessage)
	{
		ShowAlert(alertMessage, "Back");
	}
	public void ShowAlert(string alertMessage, string backButtonText)
	{
		// While an alert is open, a new message is appended on a new line and its button label is
		// added if it is missing. The warning sound plays only for the first alert.
		if (alertWindow.activeSelf)
		{
			alertWindowText.text += "\r\n" + alertMessage;
			if (!alertBackButtonText.text.Contains(backButtonText))
				alertBackButtonText.text += ", " + backButtonText;
			return;
		}
		PlayDefaultSound(DefaultSounds.Warning);
		alertWindowText.text = alertMessage;
		alertBackButtonText.text = backButtonText;
		alertWindow.SetActive(true);
		alertWindowControl.SetActive(true);
	}
	public void HideAlert()
	{
		// Restores the default texts so the next alert or confirmation starts fresh.
		alertWindowText.text = "Error";
		alertBackButtonText.text = "Back";
		alertCancelButtonText.text = "Cancel";
		var child = alertConfirmButton.GetComponentInChildren<Text>();
		if (child)
			child.text = "Ok";

		alertWindowControl.SetActive(false);
		alertConfirmControl.SetActive(false);
		alertWindow.SetActive(false);
	}
	public void ShowConfirmation(string message, UnityAction onConfirm)
    {
		ShowConfirmation(message, onConfirm, "Ok", "Cancel");
	}
	public void ShowConfirmation(string message, UnityAction onConfirm, string confirmButton, string cancelButton)
    {
		// A confirmation is dropped while any alert is showing.
		if (alertWindow.activeSelf)
			return;
		// Clears earlier runtime listeners so that only this onConfirm fires.
		alertConfirmButton.onClick.RemoveAllListeners();
		alertConfirmButton.onClick.AddListener(onConfirm);
		alertWindowText.text = message;
		alertCancelButtonText.text = cancelButton;
		var child = alertConfirmButton.GetComponentInChildren<Text>(true);
		if (child)
			child.text = confirmButton;

		alertWindow.SetActive(true);
		alertConfirmControl.SetActive(true);
    }

	// determines how many cards can be in the deck (#), and how many boss cards allowed (b) 
	public void RecalculateDeckValues()
	{
		// Starts from 35 and 1 and adds one for each talent carrying the matching flag. A talent
		// with both flags raises both values, so three CardValueNode talents give 38.
		maxCardValue = 35;
		bosscardsAllowed = 1;
		foreach (var t in avatarTalents)
		{
			if (t.type.HasFlag(Talent.TalentType.CardValueNode))
				maxCardValue += 1;
			if (t.type.HasFlag(Talent.TalentType.BossCardNode))
				bosscardsAllowed += 1;
		}
	}
	public Settings GetWindowSetting()
    {
		// Keeps only the window bits 1, 2 and 4 of gameSettings.
		var flags = Settings.NoHorizontalScreen | Settings.NoVerticalScreen | Settings.NoSquareScreen;
		return gameSettings & flags;
    }
	public void OpenSave(int saveID)
    {
		//should never happen anyway because UI
		if (saveID < 1 || saveID > 6)
			return;
		//open save
		SaveController.Load("Save"+saveID);
		ChangeState(new DeckBuilder()); 
    }
	public void DeleteAllSaves()
    {
		Singleton<SaveController>.Instance.DeleteSaves();
    }
	public void ExportCurrentSave()
	{
		// set suggestion on default filename
		var name = avatarName;
		if (name == "New Avatar")
			name = "My_avatar";
		// Each run of characters other than letters, digits, whitespace or hyphens becomes one
		// underscore. For example, "Sir.Bob!" becomes "Sir_Bob_", and then "Sir_Bob_.json".
		name = Regex.Replace(name, @"[^a-z0-9\s\-]+", "_", RegexOptions.IgnoreCase);
		name += ".json";
		// end suggestion default filename

		FileBrowser.ShowSaveDialog((path) =>
		{
			// Only the first chosen path is used.
			SaveController.Save(true, path[0]);
		}, null, FileBrowser.PickMode.Files, false, null, name, "Export avatar", "Export");
	}
	public void ImportSave()
	{
		FileBrowser.ShowLoadDialog((path) =>
		{
			SaveController.LoadFromFile(path[0]);
		}, null, FileBrowser.PickMode.Files, false, null, null, "Import avatar", "Import");
	}

	public static void AddToActions(Card card, List<Card> list)
    {
		actionMemory.Insert(0, new PerformedAction(card, list));
	}
	public static void AddToActions(List<Card> cards, List<Card> list)
	{
		actionMemory.Insert(0, new PerformedAction(cards, list));
	}
	public static void ClearActionMemory()
	{
		actionMemory.Clear();
	}

	[EnumAction(typeof(DefaultSounds))]
	public void PlayDefaultSound(int sound)
    {
		Singleton<GameManager>.Instance.PlayDefaultSound((DefaultSounds)sound);
    }
		public void PlayDefaultSound(DefaultSounds sound)
	{
		if (gameSettings.HasFlag(Settings.MuteSounds))
		{
			return;
        }
		AudioSource speaker;
		// Warnings and card, save, load and scene sounds use channel2, so button sounds on
		// channel1 do not cut them off.
		if(sound == DefaultSounds.Warning || sound switch {
			DefaultSounds.CardMoveSingle or 
			DefaultSounds.CardMoveMultiple or 
			DefaultSounds.SaveAvatar or
			DefaultSounds.LoadAvatar or
			DefaultSounds.ChangeScene =>
		true,
			_ => false} ) speaker = channel2;							// other stuff
		else speaker = channel1;													// mainly for buttonpresses
		// An index past the list means no clip of that type was sorted in Start.
		if (sortedSounds.Count <= (int)sound)
		{
			Debug.Log("Unrecognized sound requested. Default sound type '" + sound + "' was not sorted on startup.");
			return;
		}
		if (sortedSounds[(int)sound].Count == 0)
        {
			Debug.Log("No soundfile found for default sound type '" + sound + "'.");
			return;
        }
		if (sortedSounds[(int)sound].Count == 1)
		{
			speaker.clip = sortedSounds[(int)sound][0];
			speaker.Play();
			return;
        }
		// With two or more clips, it rerolls until the pick differs from the last one played. With
		// three clips and 1 played last, it keeps rolling until it gets 0 or 2.
		var soundIDNext = UnityEngine.Random.Range(0, sortedSounds[(int)sound].Count);
		while (soundIDNext == lastPlayedSounds[(int)sound])
        {
			soundIDNext = UnityEngine.Random.Range(0, sortedSounds[(int)sound].Count);
		}
		lastPlayedSounds[(int)sound] = soundIDNext;
		speaker.clip = sortedSounds[(int)sound][soundIDNext];
		speaker.Play();
    }

	public void PlayScrollSound(AudioSource audioSource)
	{
		if(gameSettings.HasFlag(Settings.MuteSounds) || Singleton<ScenesManager>.Instance.IsLoading() || loadingScreen.activeSelf)
        {
			return;
        }
		// While the sound is playing, each call raises the pitch by the frame time, so continued
		// scrolling sounds higher. A fresh start resets pitch to 0.6 and volume to scrollVolume.
		if (audioSource.isPlaying)
			audioSource.pitch += Time.deltaTime;
		else
		{
			audioSource.volume = scrollVolume;
			audioSource.pitch = 0.6f;
			audioSource.Play();
		}
	}

}

/// <summary>
/// One undo entry: the moved cards and the list they came from.
/// </summary>
public class PerformedAction
{
	public List<Card> cards;
	public List<Card> originList;
    /// <summary>
    /// A single card is wrapped in a new one-element list.
    /// </summary>
    public PerformedAction(Card cardToStore, List<Card> listToStore)
    {
		cards = new List<Card>();
		cards.Add(cardToStore);
		originList = listToStore;
	}
	public PerformedAction(List<Card> cardsToStore, List<Card> listToStore)
	{
		// Keeps the caller's list reference, so later changes to that list show up in this entry.
		this.cards = cardsToStore;
		originList = listToStore;
	}
}
