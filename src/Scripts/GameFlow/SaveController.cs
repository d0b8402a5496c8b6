/*
 * Keeps avatar saves, settings, volume and two version strings in PlayerPrefs, and moves avatars
 * in and out of files as JSON or plain text. Numbered save slots come from a counter that only
 * increases, and the active slot numbers are kept as a list on GameManager that is stored as one
 * comma-joined string. Each slot has an "info" summary (name, first class, colour) and a "data"
 * JSON string built by PlayerState from GameManager and CardManager. Each loader resets the avatar
 * fields and rebuilds the deck from CardManager.pool, and a successful load exits the game state
 * and opens the talent picker scene. The static currentSaveSlot ties things together: Save()
 * writes to it, loads set it, and deletes check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using UnityEngine;

/// <summary>
/// Every member except the three delete methods is static and uses no instance state, so those
/// three are the only ones that need an instance.
/// </summary>
public class SaveController : Singleton<SaveController>
{
    /// <summary>
    /// Key prefix for the legacy per-key save format; Load(string) assigns it before reading any
    /// key built from it.
    /// </summary>
    private static string currentSaveGame = "Save0";
    /// <summary>
    /// Slot the avatar was last saved to or loaded from; 0 means none. Save(int) treats 0 as
    /// invalid, so a Save() while this is 0 allocates a new slot.
    /// </summary>
    private static int currentSaveSlot = 0;

    /// <summary>
    /// The settings enum is stored as its int value; LoadGameSettings casts it back and yields 0
    /// when the key was never written.
    /// </summary>
    public static void SaveGameSettings()
    {
        PlayerPrefs.SetInt("SystemSettings", (int)Singleton<GameManager>.Instance.gameSettings);
    }

    public static void LoadGameSettings()
    {
        // The stored int is cast straight to the enum, so any integer read from prefs is accepted,
        // including one that is not a defined member.
        Singleton<GameManager>.Instance.gameSettings = (GameManager.Settings)PlayerPrefs.GetInt("SystemSettings", 0);
    }

    public static void SaveCardsVersion(string version)
    {
        PlayerPrefs.SetString("CardsVersion", version);
    }
    /// <summary>
    /// Returns "0.2.0" when no cards version was ever saved.
    /// </summary>
    public static string LoadCardsVersion()
    {
        return PlayerPrefs.GetString("CardsVersion", "0.2.0");
    }

    public static void SaveTalentsVersion(string version)
    {
        PlayerPrefs.SetString("TalentsVersion", version);
    }
    /// <summary>
    /// Returns "0.2.2" when no talents version was ever saved.
    /// </summary>
    public static string LoadTalentsVersion()
    {
        return PlayerPrefs.GetString("TalentsVersion", "0.2.2");
    }

    /// <summary>
    /// Reads, increments and writes the slot counter, then returns the new value. On empty prefs
    /// the first call returns 1. Deleting a slot never lowers the counter, so automatic allocation
    /// never hands out a deleted number again; only DeleteSaves resets it to 0.
    /// </summary>
    public static int AddSaveSlotIncrement()
    {
        int current = LoadSaveSlotIncrement() + 1;
        PlayerPrefs.SetInt("SaveSlotIncrement", current);
        return current;
    }
    public static int LoadSaveSlotIncrement()
    {
        return PlayerPrefs.GetInt("SaveSlotIncrement", 0);
    }

    /// <summary>
    /// Joins the list, so [1, 3, 4] is stored as "1,3,4". Any change to activeSaveSlots persists
    /// only after this is called.
    /// </summary>
    public static void SaveActiveSlots()
    {
        PlayerPrefs.SetString("ActiveSaveSlots", string.Join(",", Singleton<GameManager>.Instance.activeSaveSlots));
    }
    /// <summary>
    /// Replaces the list wholesale. A missing key gives "", which splits into one empty entry that
    /// fails TryParse, so the result is an empty list. Malformed entries are skipped without a
    /// message, and duplicates are kept.
    /// </summary>
    public static void LoadActiveSlots()
    {
        Singleton<GameManager>.Instance.activeSaveSlots = new List<int>();
        string[] slots = PlayerPrefs.GetString("ActiveSaveSlots", "").Split(',');
        foreach (string s in slots)
        {
            int tmpParse = 0;
            if (int.TryParse(s, out tmpParse))
            {
                Singleton<GameManager>.Instance.activeSaveSlots.Add(tmpParse);
            }
        }
    }

    public static void SaveVolumeSetting(int newVolume)
    {
        PlayerPrefs.SetInt("VolumeSetting", newVolume);
    }
    public static int LoadVolumeSetting()
    {
        // Volume defaults to 100 when never saved.
        return PlayerPrefs.GetInt("VolumeSetting", 100);
    }

    /// <summary>
    /// Saves to whichever slot was last used; with currentSaveSlot at 0 this allocates a new slot
    /// through Save(int).
    /// </summary>
    public static void Save()
    {
        Save(currentSaveSlot);
    }
    /// <summary>
    /// The default path is the Documents folder plus a backslash. It does not end in ".txt", so the
    /// JSON branch runs and the file is written as "&lt;Documents&gt;\.json".
    /// </summary>
    public static void Save(bool export)
    {
        Save(export, System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\");
    }
    /// <summary>
    /// The file is written in both cases. With export false the avatar is also saved to the current
    /// PlayerPrefs slot first; with export true only the file is written.
    /// </summary>
    public static void Save(bool export, string savePath)
    {
        if(!export)
        {
            Save();
        }
        string s = "";
        string ext = "";
        // Case-insensitive extension test: "C:\a\hero.TXT" gets the text format, and every other
        // path gets pretty-printed JSON.
        if(savePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
        {
            s = SaveTXT();
        }
        else
        {
            // ".json" is appended only when missing, so "hero" becomes "hero.json" while
            // "hero.Json" is kept as is.
            if (!savePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".json";
            }
            s = SaveJSON();
        }
        // WriteAllText replaces an existing file; any IO exception is not caught here and reaches
        // the caller.
        System.IO.File.WriteAllText(savePath + ext, s);
    }
    /// <summary>
    /// A slot number is accepted only in the range 1 to the counter. Anything else allocates a new
    /// one: with the counter at 3, Save(5) and Save(0) both become slot 4. A deleted number at or
    /// below the counter, such as Save(2) after slot 2 was removed, is reused and added back to the
    /// active list.
    /// </summary>
    public static void Save(int saveslot)
    {
        if (saveslot <= 0 || saveslot > LoadSaveSlotIncrement())
        {
            saveslot = AddSaveSlotIncrement();
        }

        // New slot numbers go into the active list, and the list is persisted at once.
        if(!Singleton<GameManager>.Instance.activeSaveSlots.Contains(saveslot))
        {
            Singleton<GameManager>.Instance.activeSaveSlots.Add(saveslot);
            SaveActiveSlots();
        }

        currentSaveSlot = saveslot;

        // Counts talents per type. A talent with several flags counts once toward each of them.
        int typeMental = 0;
        int typePhysical = 0;
        int typeSocial = 0;
        int typeMagic = 0;
        foreach (Talent t in Singleton<GameManager>.Instance.avatarTalents)
        {
            if (t.type.HasFlag(Talent.TalentType.Mental))
            {
                typeMental++;
            }
            if (t.type.HasFlag(Talent.TalentType.Physical))
            {
                typePhysical++;
            }
            if (t.type.HasFlag(Talent.TalentType.Social))
            {
                typeSocial++;
            }
            if(t.type.HasFlag(Talent.TalentType.Magic))
            {
                typeMagic++;
            }
        }
        Color talentColor;
        // Red is (physical + mental) / n, green is (social + mental) / n and blue is magic / n.
        // With 4 talents (2 Physical, 1 Mental, 1 Magic) that gives r = 3/4 = 0.75, g = 1/4 = 0.25
        // and b = 1/4 = 0.25. One talent flagged both Physical and Mental adds 2 to red, so with n
        // = 1 red is 2.
        if (Singleton<GameManager>.Instance.avatarTalents.Count > 0)
        {
            talentColor = new Color((float)(typePhysical + typeMental) / Singleton<GameManager>.Instance.avatarTalents.Count, (float)(typeSocial + typeMental) / Singleton<GameManager>.Instance.avatarTalents.Count, (float)typeMagic / Singleton<GameManager>.Instance.avatarTalents.Count);
        }
        else
        {
            // With no talents the colour falls back to white, so the division above never runs
            // with a zero count.
            talentColor = Color.white;
        }

        // Info format is "name|firstClass|r|g|b". The name is sanitized first, which turns any '|'
        // into "&#124;", so splitting on '|' in LoadSaveSlotInfo still yields exactly these five
        // fields for the name.
        string slotInfo = SaveStringSanitize(Singleton<GameManager>.Instance.avatarName);
        slotInfo += "|" + Singleton<GameManager>.Instance.firstClass;
        slotInfo += "|" + talentColor.r + "|" + talentColor.g + "|" + talentColor.b;

        PlayerPrefs.SetString("saveslot" + saveslot + "info", slotInfo);

        // Slot data is compact JSON, while file export uses the pretty-printed form.
        PlayerPrefs.SetString("saveslot" + saveslot + "data", SaveJSON(false));
    }
    /// <summary>
    /// Builds CRLF-separated "Name:", "Class(es):", "Cards:", "Talents:" and "Start aptitudes:"
    /// lines in the layout that the regex in LoadFromTXT matches. Classes are listed in the order
    /// Captain, Detective, Scholar, Tactician, Adventurer, Athlete, Diplomat, and on import the
    /// first listed class becomes firstClass. An avatar whose firstClass is Diplomat but which also
    /// has Captain therefore comes back with firstClass Captain.
    /// </summary>
    public static string SaveTXT()
    {
        string s = "";
        string aname = Singleton<GameManager>.Instance.avatarName;
        // The placeholder name "New Avatar" is exported as empty; LoadFromTXT turns an empty name
        // into "Unnamed Avatar".
        if (aname == "New Avatar")
        {
            aname = "";
        }
        aname = SaveStringSanitize(aname);
        s = "Name: " + aname + "\r\nClass(es): ";
        if (Singleton<GameManager>.Instance.classCaptain) { s += "Captain, "; }
        if (Singleton<GameManager>.Instance.classDetective) { s += "Detective, "; }
        if (Singleton<GameManager>.Instance.classScholar) { s += "Scholar, "; }
        if (Singleton<GameManager>.Instance.classTactician) { s += "Tactician, "; }
        if (Singleton<GameManager>.Instance.classAdventurer) { s += "Adventurer, "; }
        if (Singleton<GameManager>.Instance.classAthlete) { s += "Athlete, "; }
        if (Singleton<GameManager>.Instance.classDiplomat) { s += "Diplomat, "; }
        if (s.Length > 0)
        {
            // Trims the last ", ". With no class flags set the text ends in ": ", so nothing is
            // removed.
            if (s.EndsWith(", "))
            {
                s = s.Remove(s.Length - 2);
            }
        }
        s += "\r\nCards: ";
        // Collects the cards of all seven zones in a fixed order, so the export lists every owned
        // card wherever it currently sits. Every loader puts them all back into the deck.
        List<Card> savecards = new List<Card>();
        savecards.AddRange(CardManager.deck);
        savecards.AddRange(CardManager.discardPile);
        savecards.AddRange(CardManager.hand);
        savecards.AddRange(CardManager.retained);
        savecards.AddRange(CardManager.marked);
        savecards.AddRange(CardManager.selected);
        savecards.AddRange(CardManager.exchanged);
        foreach (Card card in savecards)
        {
            s += card.id.ToString() + ",";
        }
        // Drops the trailing comma. With no cards the text ends in "Cards: ", so the last
        // character is a space and nothing is removed.
        if (s.Length > 0)
        {
            if (s[s.Length - 1] == ',')
            {
                s = s.Remove(s.Length - 1);
            }
        }
        s += "\r\nTalents: ";
        // Only plain talent ids are written here, with no preservedParent, so a TXT round trip
        // resets every parent to 0.
        foreach (Talent talent in Singleton<GameManager>.Instance.avatarTalents)
        {
            s += talent.id.ToString() + ",";
        }
        if (s.Length > 0)
        {
            if (s[s.Length - 1] == ',')
            {
                s = s.Remove(s.Length - 1);
            }
        }
        // Aptitudes are written as changes from a base of 1: a value of 0 writes "-X", a value n >
        // 1 writes n - 1 copies of "X", and 1 writes nothing. Physical 3 and Social 0 with the
        // rest at 1 give "Physical,Physical,-Social". A value below 0 writes nothing and reloads
        // as 1.
        s += "\r\nStart aptitudes: ";
        if (Singleton<GameManager>.Instance.aptitudePhysical == 0)
        {
            s += "-Physical,";
        }
        for (int i = 1; i < Singleton<GameManager>.Instance.aptitudePhysical; i++)
        {
            s += "Physical,";
        }
        if (Singleton<GameManager>.Instance.aptitudeSocial == 0)
        {
            s += "-Social,";
        }
        for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeSocial; i++)
        {
            s += "Social,";
        }
        if (Singleton<GameManager>.Instance.aptitudeMental == 0)
        {
            s += "-Mental,";
        }
        for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeMental; i++)
        {
            s += "Mental,";
        }
        if (Singleton<GameManager>.Instance.aptitudeMagical == 0)
        {
            s += "-Magical,";
        }
        for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeMagical; i++)
        {
            s += "Magical,";
        }
        if (Singleton<GameManager>.Instance.aptitudeWealth == 0)
        {
            s += "-Wealth,";
        }
        for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeWealth; i++)
        {
            s += "Wealth,";
        }
        if (s.Length > 0)
        {
            if (s[s.Length - 1] == ',')
            {
                s = s.Remove(s.Length - 1);
            }
        }
        Debug.Log("Exporting as TXT: " + s);
        return s;
    }
    /// <summary>
    /// The parameterless overload pretty-prints; it is the one used for file export.
    /// </summary>
    public static string SaveJSON()
    {
        return SaveJSON(true);
    }
    public static string SaveJSON(bool prettyprint)
    {
        // Takes a fresh snapshot of the manager state on every call.
        PlayerState savestate = new PlayerState();
        savestate.LoadFromManager();
        return JsonUtility.ToJson(savestate, prettyprint);
    }

    /// <summary>
    /// Serialized by JsonUtility, which uses the public field names as JSON keys. These names must
    /// match the keys in the fallback literal in Load(int) and in existing saves, so renaming a
    /// field changes the save format.
    /// </summary>
    [Serializable]
    public struct PlayerState
    {
        public string Name;
        public string FirstClass;
        public string[] Classes;
        public int[] Cards;
        public string[] Talents;
        public string[] Startaptitudes;

        /// <summary>
        /// Copies GameManager and CardManager state into the fields. An empty name or the
        /// placeholder "New Avatar" becomes "Unnamed Avatar" and is then sanitized, for example
        /// "Rook &amp; Co!" becomes "Rook &amp;#38; Co&amp;#33;". LoadFromJSON HtmlDecodes it back.
        /// </summary>
        public void LoadFromManager()
        {
            Name = Singleton<GameManager>.Instance.avatarName;
            if (Name == "New Avatar" || Name == "")
            {
                Name = "Unnamed Avatar";
            }
            Name = SaveStringSanitize(Name);

            FirstClass = Singleton<GameManager>.Instance.firstClass;

            // Classes are written in alphabetical order. FirstClass is stored separately, so the
            // order of this array does not decide which class comes first on load.
            List<string> currentClasses = new List<string>();
            if (Singleton<GameManager>.Instance.classAdventurer) { currentClasses.Add("Adventurer"); }
            if (Singleton<GameManager>.Instance.classAthlete) { currentClasses.Add("Athlete"); }
            if (Singleton<GameManager>.Instance.classCaptain) { currentClasses.Add("Captain"); }
            if (Singleton<GameManager>.Instance.classDetective) { currentClasses.Add("Detective"); }
            if (Singleton<GameManager>.Instance.classDiplomat) { currentClasses.Add("Diplomat"); }
            if (Singleton<GameManager>.Instance.classScholar) { currentClasses.Add("Scholar"); }
            if (Singleton<GameManager>.Instance.classTactician) { currentClasses.Add("Tactician"); }
            Classes = currentClasses.ToArray();

            // Same seven-zone order as SaveTXT, flattened to card ids.
            List<Card> savecards = new List<Card>();
            savecards.AddRange(CardManager.deck);
            savecards.AddRange(CardManager.discardPile);
            savecards.AddRange(CardManager.hand);
            savecards.AddRange(CardManager.retained);
            savecards.AddRange(CardManager.marked);
            savecards.AddRange(CardManager.selected);
            savecards.AddRange(CardManager.exchanged);
            Cards = new int[savecards.Count];
            for (int i = 0; i < savecards.Count; i++)
            {
                Cards[i] = savecards[i].id;
            }

            Talents = new string[Singleton<GameManager>.Instance.avatarTalents.Count];
            for (int i = 0; i < Singleton<GameManager>.Instance.avatarTalents.Count; i++)
            {
                // A talent with preservedParent > 0 is stored as "parent:id", otherwise as "id":
                // parent 12 and id 40 give "12:40". LoadFromJSON splits this back apart.
                Talents[i] = (Singleton<GameManager>.Instance.avatarTalents[i].preservedParent > 0 ? Singleton<GameManager>.Instance.avatarTalents[i].preservedParent + ":" : "") + Singleton<GameManager>.Instance.avatarTalents[i].id;
            }

            // All "-X" tokens come first, then the positive repeats. The loaders apply each token
            // as an independent +1 or -1, so token order does not affect the result.
            List<string> currentAptitudes = new List<string>();
            if (Singleton<GameManager>.Instance.aptitudePhysical == 0)
            {
                currentAptitudes.Add("-Physical");
            }
            if (Singleton<GameManager>.Instance.aptitudeSocial == 0)
            {
                currentAptitudes.Add("-Social");
            }
            if (Singleton<GameManager>.Instance.aptitudeMental == 0)
            {
                currentAptitudes.Add("-Mental");
            }
            if (Singleton<GameManager>.Instance.aptitudeMagical == 0)
            {
                currentAptitudes.Add("-Magical");
            }
            if (Singleton<GameManager>.Instance.aptitudeWealth == 0)
            {
                currentAptitudes.Add("-Wealth");
            }
            for (int i = 1; i < Singleton<GameManager>.Instance.aptitudePhysical; i++)
            {
                currentAptitudes.Add("Physical");
            }
            for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeSocial; i++)
            {
                currentAptitudes.Add("Social");
            }
            for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeMental; i++)
            {
                currentAptitudes.Add("Mental");
            }
            for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeMagical; i++)
            {
                currentAptitudes.Add("Magical");
            }
            for (int i = 1; i < Singleton<GameManager>.Instance.aptitudeWealth; i++)
            {
                currentAptitudes.Add("Wealth");
            }
            Startaptitudes = currentAptitudes.ToArray();
        }
    }
    /// <summary>
    /// Replaces each character other than an ASCII letter, digit, whitespace, '-' or '_' with a
    /// decimal reference "&amp;#N;" of its UTF-16 code unit. '&amp;', '#' and ';' are escaped too,
    /// so HtmlDecode restores the input exactly. The output never contains '|' or ',', the
    /// separators used in the info string.
    /// </summary>
    public static string SaveStringSanitize(string unclean)
    {
        return Regex.Replace(unclean, @"[^a-z0-9\s\-_]", m => "&#" + Convert.ToInt32(m.Value[0]) + ";", RegexOptions.IgnoreCase);
    }


    /// <summary>
    /// Reads the legacy format, which keeps separate keys named after the save: the bare name holds
    /// comma-separated card ids, and the suffixes "Name", "isCaptain" and the like, "Talents" and
    /// "StartAptitudes" hold the rest. Only "Save1" to "Save6" are accepted; any other value logs
    /// and returns with nothing changed. currentSaveSlot is set to 0, so a later Save() creates a
    /// new numbered slot rather than writing to legacy keys.
    /// </summary>
    public static void Load(string saveGame)
    {
        if (saveGame != "Save1" && saveGame != "Save2" && saveGame != "Save3" && saveGame != "Save4" && saveGame != "Save5" && saveGame != "Save6")
        {
            Debug.Log("An incorrect savegame was provided. Returning to the menu and exitting this loading procedure.");
            return;
        }
        currentSaveGame = saveGame;
        currentSaveSlot = 0;

        string defaultSave = "";
        defaultSave = Singleton<GameManager>.Instance.defaultDeck.text;

        // A missing card key yields the default deck text, while a key stored as "" takes the "No
        // cards found" branch.
        string saveString = PlayerPrefs.GetString(currentSaveGame, defaultSave);

        Debug.Log("Loading: " + saveString);

        // Every zone is emptied before the rebuild, also in the empty branch, which leaves the
        // avatar with no cards.
        CardManager.SendAllCardsToPool();

        if (saveString == "")
        {
            Singleton<GameManager>.Instance.ShowAlert("No cards found on this save.");
        }
        else
        {
            string[] correctSaveString = saveString.Split(',');
            // TryParse sets the out value to 0 on failure, so a bad entry stays 0 in cardData. The
            // matching loop below then moves a pooled card with id 0 if the pool has one.
            int[] cardData = new int[correctSaveString.Length];
            bool noInvalidCard = true;
            string invalidCardString = "";
            for (int i = 0; i < correctSaveString.Length; i++)
            {
                if (!int.TryParse(correctSaveString[i], out cardData[i]))
                {
                    Debug.Log("Unable to parse '" + correctSaveString[i] + "' to an integer. \nSkipping the corrupted card ID and continue to load.");
                    invalidCardString += (noInvalidCard ? "" : ", ") + correctSaveString[i];
                    noInvalidCard = false;
                }
            }
            if (!noInvalidCard)
            {
                Singleton<GameManager>.Instance.ShowAlert("The following card number(s) could not be found and were not loaded: '" + invalidCardString + "'.\nConsider overwriting or deleting this saved avatar.");
            }

            // For each id, the first pool card with that id is moved to the deck and the scan of
            // the pool stops right there. Ids with no pooled card are skipped without a message.
            foreach (int cid in cardData)
            {
                foreach (Card tmpC in CardManager.pool)
                {
                    if (cid == tmpC.id)
                    {
                        CardManager.SendCardToZone(tmpC, CardManager.deck);
                        break;
                    }
                }
            }
        }

        // Set when the save has no name, and used below to suppress the missing-talents and
        // missing-aptitudes alerts for such saves.
        bool nameNotFound = false;
        string avatarName = PlayerPrefs.GetString(currentSaveGame + "Name", "");
        if (avatarName == "")
        {
            Singleton<GameManager>.Instance.avatarName = "New Avatar";
            nameNotFound = true;
        }
        else
        {
            Singleton<GameManager>.Instance.avatarName = avatarName;
        }

        // firstClass becomes the first set flag in the order Captain, Detective, Scholar,
        // Tactician, Adventurer, Athlete, Diplomat. When no flag is set, firstClass keeps whatever
        // value it had before this call.
        bool hasFirstClass = false;

        if (PlayerPrefs.GetInt(currentSaveGame + "isCaptain", 0) == 1)
        {
            Singleton<GameManager>.Instance.classCaptain = true;
            if(!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Captain";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classCaptain = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isDetective", 0) == 1)
        {
            Singleton<GameManager>.Instance.classDetective = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Detective";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classDetective = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isScholar", 0) == 1)
        {
            Singleton<GameManager>.Instance.classScholar = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Scholar";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classScholar = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isTactician", 0) == 1)
        {
            Singleton<GameManager>.Instance.classTactician = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Tactician";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classTactician = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isAdventurer", 0) == 1)
        {
            Singleton<GameManager>.Instance.classAdventurer = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Adventurer";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classAdventurer = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isAthlete", 0) == 1)
        {
            Singleton<GameManager>.Instance.classAthlete = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Athlete";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classAthlete = false;
        }
        if (PlayerPrefs.GetInt(currentSaveGame + "isDiplomat", 0) == 1)
        {
            Singleton<GameManager>.Instance.classDiplomat = true;
            if (!hasFirstClass)
            {
                hasFirstClass = true;
                Singleton<GameManager>.Instance.firstClass = "Diplomat";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.classDiplomat = false;
        }

        // Talent ids are matched against allTalents. Unknown numeric ids are dropped without a
        // message, non-numeric ones are logged, and preservedParent is left as it was.
        // RecalculateDeckValues runs only when a talent string exists.
        Singleton<GameManager>.Instance.avatarTalents.Clear();
        string talentSaveString = PlayerPrefs.GetString(currentSaveGame + "Talents", "");
        if (talentSaveString == "")
        {
            if (!nameNotFound)
            {
                Singleton<GameManager>.Instance.ShowAlert("No talents found on this save.");
            }
        }
        else
        {
            string[] correctTalentSaveString = talentSaveString.Split(',');
            for (int i = 0; i < correctTalentSaveString.Length; i++)
            {
                int tmpTalentParse = 0;
                if (int.TryParse(correctTalentSaveString[i], out tmpTalentParse))
                {
                    foreach (Talent tmpT in Singleton<GameManager>.Instance.allTalents)
                    {
                        if (tmpTalentParse == tmpT.id)
                        {
                            Singleton<GameManager>.Instance.avatarTalents.Add(tmpT);
                            break;
                        }
                    }
                }
                else
                {
                    Debug.Log("Unable to parse '" + correctTalentSaveString[i] + "' to an integer. \nSkipping the corrupted talent ID and continue to load.");
                }
            }
            Singleton<GameManager>.Instance.RecalculateDeckValues();
        }

        // Each aptitude starts at 1 with 3 points in the pool, and every token shifts one aptitude
        // and the pool in opposite directions. "Physical,-Wealth" gives Physical 2, Wealth 0 and
        // pool 3 - 1 + 1 = 3. Nothing is clamped, so many positive tokens drive the pool below 0.
        Singleton<GameManager>.Instance.aptitudePhysical = 1;
        Singleton<GameManager>.Instance.aptitudeSocial = 1;
        Singleton<GameManager>.Instance.aptitudeMental = 1;
        Singleton<GameManager>.Instance.aptitudeMagical = 1;
        Singleton<GameManager>.Instance.aptitudeWealth = 1;
        Singleton<GameManager>.Instance.aptitudePointsPool = 3;
        string startaptitudes = PlayerPrefs.GetString(currentSaveGame + "StartAptitudes", "");
        if (startaptitudes == "")
        {
            if (!nameNotFound)
            {
                Singleton<GameManager>.Instance.ShowAlert("No starting aptitudes found on this save.");
            }
        }
        else
        {
            string[] correctAptitudeString = startaptitudes.Split(',');
            for (int i = 0; i < correctAptitudeString.Length; i++)
            {
                // Matching is case-insensitive through ToLower and also accepts "magic" for
                // magical. Here continue simply moves to the next token, the same as break would.
                switch (correctAptitudeString[i].ToLower())
                {
                    case "physical":
                        Singleton<GameManager>.Instance.aptitudePhysical++;
                        Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                        continue;
                    case "social":
                        Singleton<GameManager>.Instance.aptitudeSocial++;
                        Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                        continue;
                    case "mental":
                        Singleton<GameManager>.Instance.aptitudeMental++;
                        Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                        continue;
                    case "magical":
                    case "magic":
                        Singleton<GameManager>.Instance.aptitudeMagical++;
                        Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                        continue;
                    case "wealth":
                        Singleton<GameManager>.Instance.aptitudeWealth++;
                        Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                        continue;
                    case "-physical":
                        Singleton<GameManager>.Instance.aptitudePhysical--;
                        Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                        continue;
                    case "-social":
                        Singleton<GameManager>.Instance.aptitudeSocial--;
                        Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                        continue;
                    case "-mental":
                        Singleton<GameManager>.Instance.aptitudeMental--;
                        Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                        continue;
                    case "-magical":
                    case "-magic":
                        Singleton<GameManager>.Instance.aptitudeMagical--;
                        Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                        continue;
                    case "-wealth":
                        Singleton<GameManager>.Instance.aptitudeWealth--;
                        Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                        continue;
                    default:
                        Debug.Log("Unable to recognize '" + correctAptitudeString[i] + "' as an aptitude. \nSkipping the corrupted starting aptitude and continue to load.");
                        continue;
                }
            }
        }


        // Leaves the current game state before switching to the talent picker; the JSON and TXT
        // loaders end the same way.
        GameManager.GameState.Exit();
        Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Talentpicker);
    }

    /// <summary>
    /// First resets the avatar to a blank baseline: no classes, no talents, aptitudes at 1, pool 3
    /// and every card back in the pool. A slot number of 0 or below, or one not in the active list,
    /// loads a new avatar with the default deck and sets currentSaveSlot to 0, so the next Save()
    /// allocates a fresh slot. Otherwise the slot's JSON is loaded.
    /// </summary>
    public static void Load(int saveslot)
    {
        Singleton<GameManager>.Instance.avatarName = "Unnamed Avatar";

        CardManager.SendAllCardsToPool();

        Singleton<GameManager>.Instance.firstClass = "";

        Singleton<GameManager>.Instance.classAdventurer = false;
        Singleton<GameManager>.Instance.classAthlete = false;
        Singleton<GameManager>.Instance.classCaptain = false;
        Singleton<GameManager>.Instance.classDetective = false;
        Singleton<GameManager>.Instance.classDiplomat = false;
        Singleton<GameManager>.Instance.classScholar = false;
        Singleton<GameManager>.Instance.classTactician = false;

        Singleton<GameManager>.Instance.avatarTalents.Clear();

        Singleton<GameManager>.Instance.aptitudePhysical = 1;
        Singleton<GameManager>.Instance.aptitudeSocial = 1;
        Singleton<GameManager>.Instance.aptitudeMental = 1;
        Singleton<GameManager>.Instance.aptitudeMagical = 1;
        Singleton<GameManager>.Instance.aptitudeWealth = 1;
        Singleton<GameManager>.Instance.aptitudePointsPool = 3;


        if (saveslot <= 0 || !Singleton<GameManager>.Instance.activeSaveSlots.Contains(saveslot))
        {
            currentSaveSlot = 0;
            Singleton<GameManager>.Instance.avatarName = "Unnamed Avatar";

            foreach (string id in Singleton<GameManager>.Instance.defaultDeck.text.Split(','))
            {
                int tmpParse = 0;
                if (int.TryParse(id, out tmpParse))
                {
                    foreach (Card tmpC in CardManager.pool)
                    {
                        if (tmpParse == tmpC.id)
                        {
                            CardManager.SendCardToZone(tmpC, CardManager.deck);
                            break;
                        }
                    }
                }
            }

            GameManager.GameState.Exit();
            Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Talentpicker);
            return;
        }
        currentSaveSlot = saveslot;

        // When the data key is missing, the fallback JSON inserts the default deck text straight
        // into the Cards array. "1,2,3" becomes "Cards": [ 1,2,3 ], which parses only if that text
        // is a plain comma-separated list of integers.
        LoadFromJSON(PlayerPrefs.GetString("saveslot" + saveslot + "data", "{ \"Name\": \"Unnamed Avatar\", \"FirstClass\": \"\", \"Classes\": [], \"Cards\": [ " + Singleton<GameManager>.Instance.defaultDeck.text + " ], \"Talents\": [], \"Startaptitudes\": [] }"));
    }

    /// <summary>
    /// Chooses the format from the text after the last dot, ignoring case, so "hero.TXT" loads as
    /// text. A path with no dot uses the whole path as the extension and gets the "Unrecognized
    /// filetype" alert. Read errors are not caught here.
    /// </summary>
    public static void LoadFromFile(string path)
    {
        if(!System.IO.File.Exists(path))
        {
            Singleton<GameManager>.Instance.ShowAlert("No file at selected path.");
            return;
        }
        string[] fileparts = path.Split('.');
        switch (fileparts[fileparts.Length - 1].ToLower())
        {
            case "txt":
                LoadFromTXT(System.IO.File.ReadAllText(path));
                break;
            case "json":
                LoadFromJSON(System.IO.File.ReadAllText(path));
                break;
            default:
                Singleton<GameManager>.Instance.ShowAlert("Unrecognized filetype.");
                break;
        }
    }
    /// <summary>
    /// The whole input must match a case-insensitive regex anchored at both ends. The name is
    /// captured lazily up to "class(es):"; since '.' stops at a line break it cannot span lines,
    /// while \s absorbs the CRLF between sections. Class tokens are letters, card and talent tokens
    /// are digits, and aptitude tokens are letters with an optional leading '-'. The talents and
    /// start aptitudes sections may be absent. If the match fails, no state is touched and only the
    /// failure alert is shown.
    /// </summary>
    public static void LoadFromTXT(string savestring)
    {
        string defaultSave = "";
        defaultSave = Singleton<GameManager>.Instance.defaultDeck.text;

        Debug.Log("Loading: " + savestring);

        bool noInvalid = true;

        Match m = Regex.Match(savestring, @"^name:\s*(?<name>.*?)\s*class\(es\):\s*(?:(?<class>[a-z]+)(?:,\s?|(?=\s*cards)))*\s*cards:\s*(?:(?<card>[0-9]+)(?:,\s?|(?=\s*talents)|(?=\s*$)))*\s*(?:talents:\s*(?:(?<talent>[0-9]+)(?:,\s?|(?=\s*start\s?aptitudes:\s*)|(?=\s*$)))*)?\s*(?:start\s?aptitudes:\s*(?:(?<aptitude>-?[a-z]+)(?:,\s?|(?=\s*$)))*)?\s*$", RegexOptions.IgnoreCase);
        if (m.Success)
        {
            //cards
            int[] cardData = new int[m.Groups["card"].Captures.Count];
            string invalidCardString = "";
            int j = 0;
            foreach (Capture c in m.Groups["card"].Captures)
            {
                // The regex allows digits only, so parsing fails only on overflow, such as an
                // 11-digit id. The failed slot then stays 0.
                if (!int.TryParse(c.Value, out cardData[j]))
                {
                    Debug.Log("Unable to parse '" + c.Value + "' to an integer. \nSkipping the corrupted card ID and continue to load.");
                    invalidCardString += (noInvalid ? "" : ", ") + c.Value;
                    noInvalid = false;
                }
                j++;
            }
            if (!noInvalid)
            {
                Singleton<GameManager>.Instance.ShowAlert("The following card number(s) could not be found and were not loaded: '" + invalidCardString + "'.\nConsider overwriting or deleting this saved avatar.");
            }

            // The zones are emptied only after the text has matched, so a rejected file leaves the
            // current deck untouched.
            CardManager.SendAllCardsToPool();

            foreach (int cid in cardData)
            {
                foreach (Card tmpC in CardManager.pool)
                {
                    if (cid == tmpC.id)
                    {
                        CardManager.SendCardToZone(tmpC, CardManager.deck);
                        break;
                    }
                }
            }

            //name
            string avatarName = HttpUtility.HtmlDecode(m.Groups["name"].Value);
            if (avatarName == "")
            {
                Singleton<GameManager>.Instance.avatarName = "Unnamed Avatar";
            }
            else
            {
                Singleton<GameManager>.Instance.avatarName = avatarName;
            }

            //classes
            List<string> currentClasses = new List<string>();
            foreach (Capture c in m.Groups["class"].Captures)
            {
                currentClasses.Add(c.Value);
            }
            if (currentClasses.Count > 0)
            {
                // firstClass is the first listed class with everything except letters removed. The
                // flags below use an exact, case-sensitive Contains, so "captain" in lowercase can
                // still become firstClass but sets no Captain flag.
                Singleton<GameManager>.Instance.firstClass = Regex.Replace(currentClasses[0], @"[^a-z]", "", RegexOptions.IgnoreCase);
            }
            else
            {
                Singleton<GameManager>.Instance.firstClass = "";
            }
            Singleton<GameManager>.Instance.classCaptain = currentClasses.Contains("Captain");
            Singleton<GameManager>.Instance.classDetective = currentClasses.Contains("Detective");
            Singleton<GameManager>.Instance.classScholar = currentClasses.Contains("Scholar");
            Singleton<GameManager>.Instance.classTactician = currentClasses.Contains("Tactician");
            Singleton<GameManager>.Instance.classAdventurer = currentClasses.Contains("Adventurer");
            Singleton<GameManager>.Instance.classAthlete = currentClasses.Contains("Athlete");
            Singleton<GameManager>.Instance.classDiplomat = currentClasses.Contains("Diplomat");

            //talents
            Singleton<GameManager>.Instance.avatarTalents.Clear();
            if (m.Groups["talent"].Captures.Count > 0)
            {
                string invalidTalentString = "";
                noInvalid = true;
                foreach (Capture c in m.Groups["talent"].Captures)
                {
                    int tmpParse = 0;
                    if (int.TryParse(c.Value, out tmpParse))
                    {
                        bool found = false;
                        foreach (Talent tmpT in Singleton<GameManager>.Instance.allTalents)
                        {
                            if (tmpT.id == tmpParse)
                            {
                                tmpT.preservedParent = 0;
                                Singleton<GameManager>.Instance.avatarTalents.Add(tmpT);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            invalidTalentString += (noInvalid ? "" : ", ") + c.Value + " (invalid)";
                            noInvalid = false;
                        }
                    }
                    else
                    {
                        invalidTalentString += (noInvalid ? "" : ", ") + c.Value + " (not a number)";
                        noInvalid = false;
                    }
                }
                if (!noInvalid)
                {
                    Singleton<GameManager>.Instance.ShowAlert("The following talent number(s) could not be found and were not loaded: '" + invalidTalentString + "'.\nConsider overwriting or deleting this saved avatar.");
                }
                Singleton<GameManager>.Instance.RecalculateDeckValues();
            }
            else
            {
                Singleton<GameManager>.Instance.ShowAlert("This is an older save file, it doesn't seem to have included talents. \nSkipping talents in load.");
            }

            //starting aptitudes
            Singleton<GameManager>.Instance.aptitudePhysical = 1;
            Singleton<GameManager>.Instance.aptitudeSocial = 1;
            Singleton<GameManager>.Instance.aptitudeMental = 1;
            Singleton<GameManager>.Instance.aptitudeMagical = 1;
            Singleton<GameManager>.Instance.aptitudeWealth = 1;
            Singleton<GameManager>.Instance.aptitudePointsPool = 3;
            if (m.Groups["aptitude"].Captures.Count > 0)
            {
                foreach (Capture c in m.Groups["aptitude"].Captures)
                {
                    switch (c.Value.ToLower())
                    {
                        case "physical":
                            Singleton<GameManager>.Instance.aptitudePhysical++;
                            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                            break;
                        case "social":
                            Singleton<GameManager>.Instance.aptitudeSocial++;
                            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                            break;
                        case "mental":
                            Singleton<GameManager>.Instance.aptitudeMental++;
                            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                            break;
                        case "magical":
                        case "magic":
                            Singleton<GameManager>.Instance.aptitudeMagical++;
                            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                            break;
                        case "wealth":
                            Singleton<GameManager>.Instance.aptitudeWealth++;
                            Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                            break;
                        case "-physical":
                            Singleton<GameManager>.Instance.aptitudePhysical--;
                            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                            break;
                        case "-social":
                            Singleton<GameManager>.Instance.aptitudeSocial--;
                            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                            break;
                        case "-mental":
                            Singleton<GameManager>.Instance.aptitudeMental--;
                            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                            break;
                        case "-magical":
                        case "-magic":
                            Singleton<GameManager>.Instance.aptitudeMagical--;
                            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                            break;
                        case "-wealth":
                            Singleton<GameManager>.Instance.aptitudeWealth--;
                            Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                            break;
                        default:
                            Debug.Log("Unable to recognize '" + c.Value + "' as an aptitude. \nSkipping the corrupted starting aptitude and continue to load.");
                            break;
                    }
                }
            }
            else
            {
                Singleton<GameManager>.Instance.ShowAlert("This is an older save file, it doesn't seem to have included start aptitudes. \nSkipping start aptitudes in load.");
            }

            // The success path returns here, so the failure alert below is reached only when the
            // regex does not match.
            Debug.Log("Avatar '" + avatarName + "' successfully loaded with " + currentClasses.Count + " classes and " + cardData.Length + " cards.");
            GameManager.GameState.Exit();
            Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Talentpicker);
            return;
        }
        Singleton<GameManager>.Instance.ShowAlert("Unable to load the save file.");
    }
    /// <summary>
    /// Parses the JSON into a PlayerState and overwrites the name, classes, first class, deck,
    /// talents and aptitudes from it. Class names are matched ignoring case, and unknown names are
    /// ignored.
    /// </summary>
    public static void LoadFromJSON(string saveString)
    {
        PlayerState s = JsonUtility.FromJson<PlayerState>(saveString);


        Singleton<GameManager>.Instance.avatarName = HttpUtility.HtmlDecode(s.Name);

        Singleton<GameManager>.Instance.classAdventurer = false;
        Singleton<GameManager>.Instance.classAthlete = false;
        Singleton<GameManager>.Instance.classCaptain = false;
        Singleton<GameManager>.Instance.classDetective = false;
        Singleton<GameManager>.Instance.classDiplomat = false;
        Singleton<GameManager>.Instance.classScholar = false;
        Singleton<GameManager>.Instance.classTactician = false;

        for (int i = 0; i < s.Classes.Length; i++)
        {
            switch (s.Classes[i].ToLower())
            {
                case "adventurer":
                    Singleton<GameManager>.Instance.classAdventurer = true;
                    continue;
                case "athlete":
                    Singleton<GameManager>.Instance.classAthlete = true;
                    continue;
                case "captain":
                    Singleton<GameManager>.Instance.classCaptain = true;
                    continue;
                case "detective":
                    Singleton<GameManager>.Instance.classDetective = true;
                    continue;
                case "diplomat":
                    Singleton<GameManager>.Instance.classDiplomat = true;
                    continue;
                case "scholar":
                    Singleton<GameManager>.Instance.classScholar = true;
                    continue;
                case "tactician":
                    Singleton<GameManager>.Instance.classTactician = true;
                    continue;
                default:
                    continue;
            }
        }
        // An empty or null FirstClass falls back to the first entry of Classes. Either value is
        // reduced to letters only, so "Captain!" becomes "Captain".
        if (s.FirstClass == null || s.FirstClass == "")
        {
            if (s.Classes.Length > 0)
            {
                Singleton<GameManager>.Instance.firstClass = Regex.Replace(s.Classes[0], @"[^a-z]", "", RegexOptions.IgnoreCase);
            }
            else
            {
                Singleton<GameManager>.Instance.firstClass = "";
            }
        }
        else
        {
            Singleton<GameManager>.Instance.firstClass = Regex.Replace(s.FirstClass, @"[^a-z]", "", RegexOptions.IgnoreCase);
        }

        // Same deck rebuild as the other loaders: each saved id moves the first matching pool card
        // into the deck.
        CardManager.SendAllCardsToPool();
        for (int i = 0; i < s.Cards.Length; i++)
        {
            foreach (Card tmpC in CardManager.pool)
            {
                if (s.Cards[i] == tmpC.id)
                {
                    CardManager.SendCardToZone(tmpC, CardManager.deck);
                    break;
                }
            }
        }

        Singleton<GameManager>.Instance.avatarTalents.Clear();
        // A "parent:id" entry such as "12:40" adds talent 40 with preservedParent 12. A parent
        // that does not parse, as in "x:40", gives 0, and a plain "40" also gives 0. Only the
        // first two parts of a split count, so "1:2:3" means parent 1 and id 2. The parent is
        // written onto the shared object from allTalents.
        for (int i = 0; i < s.Talents.Length; i++)
        {
            foreach (Talent tmpT in Singleton<GameManager>.Instance.allTalents)
            {
                if (s.Talents[i].Contains(":"))
                {
                    string[] tmpP = s.Talents[i].Split(':');
                    int tmpParse = 0;
                    if (int.TryParse(tmpP[1], out tmpParse) && tmpParse == tmpT.id)
                    {
                        int tmpPParse = 0;
                        if (int.TryParse(tmpP[0], out tmpPParse))
                        {
                            tmpT.preservedParent = tmpPParse;
                        }
                        else
                        {
                            tmpT.preservedParent = 0;
                        }
                        Singleton<GameManager>.Instance.avatarTalents.Add(tmpT);
                        break;
                    }
                }
                else
                {
                    int tmpParse = 0;
                    if (int.TryParse(s.Talents[i], out tmpParse) && tmpParse == tmpT.id)
                    {
                        tmpT.preservedParent = 0;
                        Singleton<GameManager>.Instance.avatarTalents.Add(tmpT);
                        break;
                    }
                }
            }
        }
        // Unlike the other two loaders, this one always recalculates, even when no talents were
        // loaded.
        Singleton<GameManager>.Instance.RecalculateDeckValues();

        // Same aptitude baseline and token rules as the other loaders.
        Singleton<GameManager>.Instance.aptitudePhysical = 1;
        Singleton<GameManager>.Instance.aptitudeSocial = 1;
        Singleton<GameManager>.Instance.aptitudeMental = 1;
        Singleton<GameManager>.Instance.aptitudeMagical = 1;
        Singleton<GameManager>.Instance.aptitudeWealth = 1;
        Singleton<GameManager>.Instance.aptitudePointsPool = 3;
        for (int i = 0; i < s.Startaptitudes.Length; i++)
        {
            switch (s.Startaptitudes[i].ToLower())
            {
                case "physical":
                    Singleton<GameManager>.Instance.aptitudePhysical++;
                    Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                    continue;
                case "social":
                    Singleton<GameManager>.Instance.aptitudeSocial++;
                    Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                    continue;
                case "mental":
                    Singleton<GameManager>.Instance.aptitudeMental++;
                    Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                    continue;
                case "magical":
                case "magic":
                    Singleton<GameManager>.Instance.aptitudeMagical++;
                    Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                    continue;
                case "wealth":
                    Singleton<GameManager>.Instance.aptitudeWealth++;
                    Singleton<GameManager>.Instance.aptitudePointsPool -= 1;
                    continue;
                case "-physical":
                    Singleton<GameManager>.Instance.aptitudePhysical--;
                    Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                    continue;
                case "-social":
                    Singleton<GameManager>.Instance.aptitudeSocial--;
                    Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                    continue;
                case "-mental":
                    Singleton<GameManager>.Instance.aptitudeMental--;
                    Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                    continue;
                case "-magical":
                case "-magic":
                    Singleton<GameManager>.Instance.aptitudeMagical--;
                    Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                    continue;
                case "-wealth":
                    Singleton<GameManager>.Instance.aptitudeWealth--;
                    Singleton<GameManager>.Instance.aptitudePointsPool += 1;
                    continue;
                default:
                    Debug.Log("Unable to recognize '" + s.Startaptitudes[i] + "' as an aptitude. \nSkipping the corrupted starting aptitude and continue to load.");
                    continue;
            }
        }


        GameManager.GameState.Exit();
        Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Talentpicker);
    }

    /// <summary>
    /// Returns false, with the outputs left at "", "" and white, when the slot is inactive, its
    /// info key is missing or empty, or it splits into fewer than five fields. If any colour
    /// channel fails to parse, the method still returns true but the colour stays white, because
    /// tmpColor is copied only after all three parses succeed. Alpha is forced to 1 because new
    /// Color() starts all zero. Only the name is HtmlDecoded.
    /// </summary>
    public static bool LoadSaveSlotInfo(int saveslot, out string name, out string firstClass, out Color avatarColor)
    {
        name = "";
        firstClass = "";
        avatarColor = Color.white;
        if (!Singleton<GameManager>.Instance.activeSaveSlots.Contains(saveslot))
        {
            return false;
        }
        string tmpString = PlayerPrefs.GetString("saveslot" + saveslot + "info", "");
        if (tmpString == "")
        {
            return false;
        }
        string[] parts = tmpString.Split('|');
        if (parts.Length < 5)
        {
            return false;
        }

        name = HttpUtility.HtmlDecode(parts[0]);
        firstClass = parts[1];
        Color tmpColor = new Color();
        tmpColor.a = 1f;
        if (float.TryParse(parts[2], out tmpColor.r) && float.TryParse(parts[3], out tmpColor.g) && float.TryParse(parts[4], out tmpColor.b))
        {
            avatarColor = tmpColor;
        }
        return true;
    }
    /// <summary>
    /// PlayerPrefs.DeleteAll removes every key, including settings, volume and the version strings,
    /// not just the saves. The counter is then written back as 0, the in-memory slot list is
    /// cleared and the menu is loaded.
    /// </summary>
    public void DeleteSaves()
    {
        Debug.LogWarning("Deleting all saves!");
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("SaveSlotIncrement", 0);
        Singleton<GameManager>.Instance.activeSaveSlots.Clear();
        GameManager.GameState.Exit();
        Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);
    }
    /// <summary>
    /// Removes the slot from the active list and persists the list, then deletes its info and data
    /// keys if present. The counter is not lowered. Only when the deleted slot is the current one
    /// is currentSaveSlot reset and the game state exited; the menu scene is loaded in every case.
    /// </summary>
    public void DeleteSaveSlot(int saveslot)
    {
        Debug.LogWarning("Deleting saveslot " + saveslot);
        if (Singleton<GameManager>.Instance.activeSaveSlots.Contains(saveslot))
        {
            Singleton<GameManager>.Instance.activeSaveSlots.Remove(saveslot);
            SaveActiveSlots();
        }
        if (PlayerPrefs.HasKey("saveslot" + saveslot + "info"))
        {
            PlayerPrefs.DeleteKey("saveslot" + saveslot + "info");
        }
        if (PlayerPrefs.HasKey("saveslot" + saveslot + "data"))
        {
            PlayerPrefs.DeleteKey("saveslot" + saveslot + "data");
        }
        if (saveslot == currentSaveSlot)
        {
            currentSaveSlot = 0;
            GameManager.GameState.Exit();
        }
        Singleton<ScenesManager>.Instance.LoadScene(ScenesManager.SceneTypes.Menu);
    }
    /// <summary>
    /// currentSaveSlot 0 means no slot has been saved or loaded, so an alert is shown instead of
    /// deleting.
    /// </summary>
    public void DeleteCurrentSlot()
    {
        if (currentSaveSlot > 0)
        {
            DeleteSaveSlot(currentSaveSlot);
        }
        else
        {
            Singleton<GameManager>.Instance.ShowAlert("No saved avatar selected");
        }
    }
}
