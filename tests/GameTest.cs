using System;
using System.IO;

/// <summary>A fresh game for each test, in its own data folder, deleted afterwards.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "fof-" + Guid.NewGuid().ToString("N"));
	protected readonly Player player = new Player();

	protected static GameManager Game => Singleton<GameManager>.Instance;

	public virtual void Dispose()
	{
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}
}
