using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brivenex
{
	/// <summary>
	/// Loads the scene named in Scene, replacing the current one.
	/// </summary>
	public class SceneLoad : MonoBehaviour
	{
		[SerializeField]
		public string Scene;

		public void Load()
		{
			SceneManager.LoadScene(Scene);
		}
	}
}
