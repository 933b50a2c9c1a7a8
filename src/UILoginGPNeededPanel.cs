/*
 * Each time it is enabled, it shows the iOS panel on an iPhone player and the Android panel on any
 * other platform, hiding the other one.
 */
using UnityEngine;

public class UILoginGPNeededPanel : MonoBehaviour {

    public GameObject panelAndroid;
    public GameObject panelIOS;

    void OnEnable()
    {
        Debug.Log("Platform = " + Application.platform);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            panelIOS.SetActive(true);
            panelAndroid.SetActive(false);
        }
        else
        {
            panelIOS.SetActive(false);
            panelAndroid.SetActive(true);
        }
    }

}
