/*
 * Shows the viewer's small profile photo in this object's UITexture and hides the preloader once
 * the load callback arrives.
 */
using CyroNor.Social;
using CyroNor.Utils;
using UnityEngine;

public class PhotoMagazineUserAvatar : MonoBehaviour
{

    public GameObject preloader;

    private UITexture mUITexture;

    private void Start()
    {
        mUITexture = GetComponent<UITexture>();

        if (SocialNetwork.Initialized && SocialNetwork.ViewerProfile != null)
        {
            SimpleImageLoader.Load(SocialNetwork.ViewerProfile.photo_small, OnImageLoaded);
        }
    }

    /// <summary>
    /// The preloader is hidden even when the loaded texture is null, as long as the UITexture
    /// exists.
    /// </summary>
    private void OnImageLoaded(Texture2D loaded_texture)
    {
        if (mUITexture != null)
        {
            mUITexture.mainTexture = loaded_texture;
            if (preloader != null) preloader.SetActive(false);
        }
    }

}
