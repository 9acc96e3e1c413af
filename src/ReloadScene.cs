/*
 * Reloads the scene at build index 0 when the attached button is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadScene : MonoBehaviour 
{
	void Awake()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClicked);
	}

	void OnClicked()
	{
		SceneManager.LoadScene (0);
	}
}
