/*
 * Shows one of five character aptitude scores on a UI text and works out its displayed value from
 * the GameManager singleton, on Start and whenever Recalculate is called. Recalculate reads the
 * base score and the rule setting, and decides whether the up and down buttons appear. It then
 * walks the avatar's talents to add bonus points and to fill up to three sub-aptitude slots.
 * Finally it clamps the result to the type's maximum and writes the text, adding a "+" when any
 * sub-aptitude was found.
 */
using UnityEngine;
using UnityEngine.UI;

public class Aptitude : MonoBehaviour
{
    public Text valueDisplay;
    public Button valueUp;
    public Button valueDown;

    public AptitudeType type;
    public enum AptitudeType {
        Undefined,
        Physical,
        Social,
        Mental,
        Magical,
        Wealth
    }

    [HideInInspector]
    public int value = 1;

    // Start is called before the first frame update
    void Start()
    {
        Recalculate();
    }

    /// <summary>
    /// One sub-aptitude slot. A talentID of 0 marks the slot as empty, and Recalculate relies on
    /// that to find free slots.
    /// </summary>
    public struct Subaptitude {
        public string title;
        public int talentID;

        public Subaptitude (string _title, int _talentID) {
            title = _title;
            talentID = _talentID;
        }
    }

    public Subaptitude[] subaptitudes = new Subaptitude[3];

    public bool canEdit = true;

    /// <summary>
    /// The button checks use the base score read from GameManager, before any talent bonus is
    /// added. The value field ends up holding the bonus-adjusted, clamped figure shown on screen.
    /// </summary>
    public void Recalculate() {
        // The slots are cleared first, so talents dropped since the last call do not linger in
        // them.
        subaptitudes[0] = new Subaptitude("", 0);
        subaptitudes[1] = new Subaptitude("", 0);
        subaptitudes[2] = new Subaptitude("", 0);

        bool ignoreRules = Singleton<GameManager>.Instance.gameSettings.HasFlag(GameManager.Settings.DontEnforceRules);
        int max = 5;
        // With DontEnforceRules set, scores may drop to 0, and the first four types may rise to 10
        // instead of 5, or 3 for Magical. Wealth is capped at 99 either way.
        int min = ignoreRules ? 0 : 1;
        Talent.TalentType talentType = Talent.TalentType.Undefined;

        switch(type) {
            case AptitudeType.Physical:
                max = ignoreRules ? 10 : 5;
                value = Singleton<GameManager>.Instance.aptitudePhysical;
                talentType = Talent.TalentType.Physical;
            break;
             case AptitudeType.Social:
                max = ignoreRules ? 10 : 5;
                value = Singleton<GameManager>.Instance.aptitudeSocial;
                talentType = Talent.TalentType.Social;
            break;
             case AptitudeType.Mental:
                max = ignoreRules ? 10 : 5;
                value = Singleton<GameManager>.Instance.aptitudeMental;
                talentType = Talent.TalentType.Mental;
            break;
             case AptitudeType.Magical:
                max = ignoreRules ? 10 : 3;
                value = Singleton<GameManager>.Instance.aptitudeMagical;
                talentType = Talent.TalentType.Magic;
            break;
             case AptitudeType.Wealth:
                max = 99;
                value = Singleton<GameManager>.Instance.aptitudeWealth;
                talentType = Talent.TalentType.Spectra;
            break;
            // Undefined hides both buttons and returns before the talent pass, so the text is left
            // as it was.
            default:
                valueUp.gameObject.SetActive(false);
                valueDown.gameObject.SetActive(false);

                return;
        }

        valueUp.gameObject.SetActive(false);
        valueDown.gameObject.SetActive(false);

        if (canEdit) {
            if (value > min) {
                valueDown.gameObject.SetActive(true);
            }

            // With rules ignored, the up button shows even at the maximum or with an empty point
            // pool. Otherwise it needs room below max and at least one pool point.
            if ((max > value && Singleton<GameManager>.Instance.aptitudePointsPool > 0) | ignoreRules) {
                valueUp.gameObject.SetActive(true);
            }
        }

        bool hasSubAptitude = false;

        if (talentType != Talent.TalentType.Undefined) {
            for (int i = 0; i < Singleton<GameManager>.Instance.avatarTalents.Count; i++) {
                // HasFlag with a combined mask needs both bits set. A talent therefore counts only
                // if it carries AptitudeIncrease and this aptitude's talent type, and each such
                // talent adds one.
                if (Singleton<GameManager>.Instance.avatarTalents[i].type.HasFlag(Talent.TalentType.AptitudeIncrease | talentType)) {
                    value++;
                }

                if (Singleton<GameManager>.Instance.avatarTalents[i].type.HasFlag(Talent.TalentType.SubAptitude | talentType)) {
                    for (int j = 0; j < 3; j++) {
                        // A talent takes the first empty slot or the slot already holding its id.
                        // When all three slots hold other ids, it is skipped.
                        if (subaptitudes[j].talentID == 0 || subaptitudes[j].talentID == Singleton<GameManager>.Instance.avatarTalents[i].id) {
                            subaptitudes[j].talentID = Singleton<GameManager>.Instance.avatarTalents[i].id;
                            subaptitudes[j].title = Singleton<GameManager>.Instance.avatarTalents[i].title;
                            hasSubAptitude = true;
                            break;
                        }
                    }
                }
            }
        }
        
        

        // Example: Magical base 3 with one matching increase talent becomes 4, then is clamped
        // back to 3 under enforced rules.
        if (value > max) {
            value = max;
        }

        if (hasSubAptitude) {
            valueDisplay.text = string.Concat(value, "+");
        } else {
            valueDisplay.text = value.ToString();
        }
    }
}
