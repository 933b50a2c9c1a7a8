/*
 * Bootstraps the party scene: when no MainApp exists yet, it spawns the application prefab and
 * stops; otherwise it requests user and quest data, refreshes locale labels and announces the
 * Party scene.
 */
using UnityEngine;

using CyroNor.TunerLife;
//==============================================================================
public class RootParty : MonoBehaviour
{
  [SerializeField] public GameObject application;
	[SerializeField] public Transform rootGUI;

	//---------------------------------------------------------------
	private void Start()
	{
		// The early return skips every request below, so they run only when a MainApp was already
		// present.
		if (FindObjectOfType<MainApp>() == null)
		{
			Instantiate(application);
			return;
		}
		
    Request.GetUserInfo();

    LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
    foreach (LocaleLabel label in labels)
    {
      label.SetText(false);
    }

    Request.QuestGet();

    GameEventDispatcher.GameEvent(ClientEvent.SceneSetted, GarageSceneType.Party);
	}
}
