/*
 * Keeps one persistent overlay, hidden at start, that hides itself when the social network is not
 * Odnoklassniki. Each time it is shown, it polls until no OK widget is active and then hides
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using Odnoklassniki;
using CyroNor;
using CyroNor.Social;


public class OdnoklassnikiFader : MonoBehaviour
{
	static OdnoklassnikiFader mInstance;

	public OdnoklassnikiFader()
	{
	}

	public static OdnoklassnikiFader Instance
	{
		get { return mInstance; }
	}

	void Awake()
	{
		// A later copy destroys itself, so the first instance stays the singleton.
		if (mInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		mInstance = this;

		DontDestroyOnLoad(gameObject);
		gameObject.SetActive(false);
	}

	void Start()
	{
		if (SocialNetwork.Initialized)
		{
			if (!SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			// The network type is unknown until initialization, so the check is deferred.
			SocialNetwork.InitializedEvent += OnSocNetInitialized;
		}
	}

	void OnSocNetInitialized(DataEventArgs data)
	{
		if (!SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
		{
			gameObject.SetActive(false);
		}
	}

	public void OnBackClick()
	{
		if (!OKWidgets.HasActiveWidget())
		{
			gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		// The first check runs after 2 seconds, then every 0.5 seconds while a widget stays
		// active.
		Invoke("CheckWidgetInactive", 2.0f);
	}

	void CheckWidgetInactive()
	{
		if (OKWidgets.HasActiveWidget())
		{
			Invoke("CheckWidgetInactive", 0.5f);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
