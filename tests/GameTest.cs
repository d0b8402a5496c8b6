using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>A fresh game for each test, in its own data folder, deleted afterwards.</summary>
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// A fresh Guid per instance keeps each test's save data apart; Dispose removes the folder with
	/// all it holds.
	/// </summary>
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "fof-" + Guid.NewGuid().ToString("N"));
	protected readonly Player player = new Player();

	protected static GameManager Game => Singleton<GameManager>.Instance;
	protected static Talent T(int id) => Game.allTalents.Single(t => t.id == id);
	protected static int[] Taken() => Game.avatarTalents.Select(t => t.id).OrderBy(i => i).ToArray();

	/// <summary>Runs commands that must each be carried out.</summary>
	protected void Run(params string[] commands)
	{
		foreach (var c in commands) Assert.Equal("", player.Run(c));
	}

	public virtual void Dispose()
	{
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}
}
