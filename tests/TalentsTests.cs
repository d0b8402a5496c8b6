using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 5: the talent picker, tried as a new user would: a new avatar from the Menu, its first class, its talents and aptitudes.</summary>
public class TalentsTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "fof-talents-" + Guid.NewGuid().ToString("N"));
	readonly Player player = new Player();

	public void Dispose()
	{
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static GameManager Game => Singleton<GameManager>.Instance;
	static TalentsPicker Picker => UnityEngine.Object.FindObjectOfType<TalentsPicker>();
	static Talent T(int id) => Game.allTalents.Single(t => t.id == id);
	static int[] Taken() => Game.avatarTalents.Select(t => t.id).OrderBy(i => i).ToArray();

	/// <summary>Boots, declines automatic update and clicks "New Avatar" on the Menu.</summary>
	void NewAvatar()
	{
		player.Boot(dir, 1920, 1080);
		player.Run("click AlertCancel");
		Assert.Equal("", player.Run("click new Saveslot button"));
	}

	/// <summary>A new avatar with its first class picked.</summary>
	void NewAvatar(string firstClass)
	{
		NewAvatar();
		Assert.Equal("", player.Run("click Pick" + firstClass));
	}

	void Run(params string[] commands)
	{
		foreach (var c in commands) Assert.Equal("", player.Run(c));
	}

	[Fact]
	public void NewAvatarPicksItsFirstClass()
	{
		NewAvatar();
		Assert.IsType<TalentsPicker>(GameManager.GameState);
		string screen = player.Screen();
		Assert.Contains("[button] PickCaptain: Captain", screen);
		Assert.Contains("[input] AvatarName: Unnamed Avatar", screen);
		Assert.DoesNotContain("Talents:", screen);
		Assert.DoesNotContain("XpLabel", screen);

		Run("click PickCaptain");

		Assert.Equal(new[] { 3 }, Taken());
		Assert.Equal("Captain", Game.firstClass);
		Assert.True(Game.classCaptain);
		Assert.False(Game.classAdventurer || Game.classTactician);
		screen = player.Screen();
		Assert.DoesNotContain("PickCaptain", screen);
		Assert.Contains("XpLabel: 0 xp", screen);
		Assert.Contains("talent 3 Captain (0,0) taken", screen);
		Assert.Contains("PhysicalValue: 1", screen);
	}
}
