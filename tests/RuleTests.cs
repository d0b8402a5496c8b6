/*
 * Calls single game classes directly, without booting the game: talent connection lookup, the hex
 * cells between two talents, and the ring of a save slot.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, through the game's own classes.
public class RuleTests
{
    public RuleTests()
    {
        StandIn.Reset(null); // PlayerPrefs in memory: no folder left behind
    }

    [Fact]
    public void TalentConnectionsByKind()
    {
        // Each connection array answers for its own ids; an id in none of them gives NONE.
        Talent talent = new GameObject("talent").AddComponent<Talent>();
        talent.simpleConnections = new[] { 2 };
        talent.oneWayConnections = new[] { 3 };
        talent.choiceConnections = new[] { 4 };
        Singleton<GameManager>.Instance.spectraIDs = new List<int> { 9 };

        Assert.Equal(Talent.TalentConnection.Simple, talent.GetConnection(2));
        Assert.Equal(Talent.TalentConnection.OneWay, talent.GetConnection(3));
        Assert.Equal(Talent.TalentConnection.Choice, talent.GetConnection(4));
        Assert.Equal(Talent.TalentConnection.NONE, talent.GetConnection(5));
        // A spectra id is not a connection of an ordinary talent.
        Assert.Equal(Talent.TalentConnection.NONE, talent.GetConnection(9));

        talent.type = Talent.TalentType.SpectraNode;
        // A SpectraNode connects to the ids in spectraIDs, but still not to ids outside every
        // list.
        Assert.NotEqual(Talent.TalentConnection.NONE, talent.GetConnection(9));
        Assert.Equal(Talent.TalentConnection.NONE, talent.GetConnection(5));
    }

    [Fact]
    public void HexStepsBetweenTalents()
    {
        // Only the cells between the ends are returned, so neighbours give an empty result.
        Assert.Equal(new[] { new Vector2Int(1, 0), new Vector2Int(2, 0) }, TalentsPicker.GetHexInBetween(0, 0, 3, 0));
        Assert.Equal(new[] { new Vector2Int(1, 1) }, TalentsPicker.GetHexInBetween(0, 0, 2, 2));
        Assert.Empty(TalentsPicker.GetHexInBetween(4, 4, 5, 4));
        // Crooked: the longer axis leads, the shorter one follows.
        Assert.Equal(new[] { new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(2, 1) }, TalentsPicker.GetHexInBetween(0, 0, 3, 1));
        Assert.Equal(new[] { new Vector2Int(0, 1), new Vector2Int(1, 1), new Vector2Int(1, 2) }, TalentsPicker.GetHexInBetween(0, 0, 1, 3));
    }

    [Fact]
    public void SaveSlotRings()
    {
        // Ring n holds 6n slots: slot 0 is the centre, 1–6 form ring 1, 7–18 ring 2, and 19 starts
        // ring 3.
        Menu menu = new GameObject("menu").AddComponent<Menu>();
        Assert.Equal(0, menu.GetHexDistance(0));
        Assert.Equal(1, menu.GetHexDistance(1));
        Assert.Equal(1, menu.GetHexDistance(6));
        Assert.Equal(2, menu.GetHexDistance(7));
        Assert.Equal(2, menu.GetHexDistance(18));
        Assert.Equal(3, menu.GetHexDistance(19));
        // 8 is the second slot of ring 2, which runs 7..18, and surplus comes out as 2.
        Assert.Equal(2, menu.GetHexDistance(8, out int surplus));
        Assert.Equal(2, surplus);
    }
}
