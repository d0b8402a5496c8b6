using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads each screen's scene beside the main scene, unloading the screen's scene loaded before it.
/// </summary>
public class ScenesManager : Singleton<ScenesManager>
{
	public enum SceneTypes { Menu, Deckbuilder, Talentpicker, Play }

	public SceneTypes currentScene;

	private bool sceneLoaded = false;
	private AsyncOperation loading;
	private AsyncOperation unloading;

	public void LoadScene(SceneTypes sceneType)
	{
		unloading = sceneLoaded ? SceneManager.UnloadSceneAsync(currentScene.ToString()) : null;
		loading = SceneManager.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Additive);
		currentScene = sceneType;
		sceneLoaded = true;
	}

	public bool IsLoading()
	{
		return (loading != null && !loading.isDone) || (unloading != null && !unloading.isDone);
	}
}
