/*
 * Opens an external games page in the browser when OnClicked is called.
 */
using UnityEngine;

namespace TalroDor
{
	public class OpenMoreGames : MonoBehaviour
	{
		public void OnClicked()
		{
			Application.OpenURL ("http://more-games.example/");
		}	

		void OnDestroy()
		{
			
		}



	}
}
