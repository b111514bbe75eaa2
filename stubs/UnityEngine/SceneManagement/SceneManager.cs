/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement. The game has one scene, which the
 * host builds; loading a scene again destroys every root object not kept with
 * DontDestroyOnLoad (the host then builds the scene anew if it wants).
 */
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex)
		{
			Unload();
		}

		public static void LoadScene(string sceneName)
		{
			Unload();
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				Unload();
			}
		}

		static void Unload()
		{
			foreach (GameObject root in Player.Roots)
			{
				if (!root.dontDestroyOnLoad)
				{
					Object.Destroy(root);
				}
			}
		}
	}
}
