/*
 * Produces three car pictures (front, angle, side) and posts them with localized text to the
 * current social network. TakeShots starts the chain, and SetView loads the prefab for one view.
 * WaitPicturesAndPost waits until that car is Ready, renders it with PrepareCurrentViewImage,
 * destroys it and moves on to the next view; after the side view it calls PostImages. mImages
 * holds the rendered textures from TakeShots until DestroyTextures frees them after posting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyroNor.Social;
using CyroNor.Utils;
using Odnoklassniki;
using Odnoklassniki.Util;
using UnityEngine;
using Debug = CyroNor.Utils.DebugHTML;

[RequireComponent(typeof(Camera))]
public class PhotoMagazineRoot : MonoBehaviour
{

    private const string PREFAB_PATH_FRONT = "PhotoMagazine/PhotoMagazineCar Front";
    private const string PREFAB_PATH_ANGLE = "PhotoMagazine/PhotoMagazineCar Angle";
    private const string PREFAB_PATH_SIDE = "PhotoMagazine/PhotoMagazineCar Side";

    /// <summary>
    /// Set in Awake; the static methods work through it, so they need an instance whose Awake has
    /// run.
    /// </summary>
    private static PhotoMagazineRoot mInstance;

    private PhotoMagazineCar mCarView;
    private Camera mCamera;
    private List<Texture2D> mImages;
    private string mPostTitle;
    private string mPostText;

    void Awake()
    {
        mInstance = this;
    }

    void Start()
    {
        mCamera = gameObject.GetComponent<Camera>();
        mCamera.enabled = false;
        ScreenManager.AddOnScreenChanged(OdnoklassnikiOnResize);
    }

    private static void OdnoklassnikiOnResize()
    {
    }

    public static void TakeShots(Texture2D first_image = null)
    {
        // Room for the optional first image plus the three rendered views.
        mInstance.mImages = new List<Texture2D>(4);

        if (first_image != null)
        {
            mInstance.mImages.Add(first_image);
        }

        SetView(PhotoMagazineCar.CarView.Front);
    }

    private static void SetView(PhotoMagazineCar.CarView view)
    {
        string prefab_path = (view == PhotoMagazineCar.CarView.Angle) ? PREFAB_PATH_ANGLE : (view == PhotoMagazineCar.CarView.Front) ? PREFAB_PATH_FRONT : PREFAB_PATH_SIDE;
        GameObject prefab = Resources.Load(prefab_path) as GameObject;
        // If the prefab cannot be loaded, no coroutine starts and the chain stops at this view.
        if (prefab != null)
        {
            GameObject gm = GameObject.Instantiate(prefab);
            gm.transform.parent = mInstance.transform;
            gm.transform.localPosition = Vector3.zero;
            gm.transform.localScale = Vector3.one;

            mInstance.mCarView = gm.GetComponent<PhotoMagazineCar>();
            mInstance.StartCoroutine(mInstance.WaitPicturesAndPost());
        }
    }

    private IEnumerator WaitPicturesAndPost()
    {
        // Polls every fixed-update step until the car view has latched Ready.
        yield return new WaitForSeconds(0.5f);
        if (mCarView == null) yield break;
        while (!mCarView.Ready)
        {
            yield return new WaitForFixedUpdate();
        }

        PhotoMagazineCar.CarView current_view = mCarView.view;

        Texture2D rendered_texture = PrepareCurrentViewImage();
        mImages.Add(rendered_texture);

        Destroy(mCarView.gameObject);
        mCarView = null;

        if (current_view == PhotoMagazineCar.CarView.Front)
        {
            SetView(PhotoMagazineCar.CarView.Angle);
        }
        else if (current_view == PhotoMagazineCar.CarView.Angle)
        {
            SetView(PhotoMagazineCar.CarView.Side);
        }
        else
        {
            PostImages();
        }
    }

    private Texture2D PrepareCurrentViewImage()
    {
        int back_width = (int)mCarView.textureBack.rect.width;
        int back_height = (int)mCarView.textureBack.rect.height;

        // The sprite's whole texture is copied. A back_width by back_height region is then read
        // from its left edge, with the top of the region at the top of the texture: for a
        // 1024x1024 texture and an 800x600 sprite, rows 424 to 1023 are read.
        RenderTexture render_back_tex = new RenderTexture(mCarView.textureBack.texture.width, mCarView.textureBack.texture.height, 24);
        RenderTexture.active = render_back_tex;
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.Blit(mCarView.textureBack.texture, render_back_tex);

        Texture2D back_tex = new Texture2D(back_width, back_height, TextureFormat.ARGB32, false);
        back_tex.ReadPixels(new Rect(0, render_back_tex.height - back_height, back_width, back_height), 0, 0, false);
        back_tex.Apply();

        Texture2D car_tex = (Texture2D)mCarView.textureCar.mainTexture;
        Material material;
        // The front view has no wheel texture, so it uses the shader without a wheel input.
        if (mCarView.view == PhotoMagazineCar.CarView.Front)
        {
            material = new Material(Shader.Find("Custom/GarageCarNoWheels2"));
        }
        else
        {
            material = new Material(Shader.Find("Custom/GarageCar2"));
            material.SetTexture("_WheelTexture", mCarView.textureWheels.mainTexture);
        }
        material.SetTexture("_BodyTexture", mCarView.textureCar.mainTexture);
        material.SetTexture("_VinylTexture", mCarView.textureVinyl.mainTexture);

        RenderTexture render_tex_2 = new RenderTexture(car_tex.width, car_tex.height, 24);
        RenderTexture.active = render_tex_2;
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        // With no source texture, the material alone draws the body, wheels and vinyl, at the body
        // texture's size.
        Graphics.Blit(null, render_tex_2, material);

        Texture2D back_car_tex = new Texture2D(back_width, back_height, TextureFormat.ARGB32, false);
        // Made transparent first because ReadPixels covers only the car's area.
        Color32[] empty_pixels = Enumerable.Repeat<Color32>(new Color32(0, 0, 0, 0), back_width * back_height).ToArray();
        back_car_tex.SetPixels32(empty_pixels);
        empty_pixels = null;
        // The car is centred horizontally and placed on the bottom edge: a back 800 wide and a car
        // 600 wide put it at x 100.
        back_car_tex.ReadPixels(new Rect(0, 0, render_tex_2.width, render_tex_2.height), (int)((back_width - render_tex_2.width) * 0.5f), 0, false);
        back_car_tex.Apply();

        // back_car_tex has the back's size, so both scale components come out as 1 and both offset
        // components as 1.
        Vector2 scale = new Vector2((float)back_width / back_car_tex.width, (float)back_height / back_car_tex.height);
        Vector2 offset = new Vector2((back_width + back_car_tex.width) * 0.5f / back_width, (back_height + back_car_tex.height) * 0.5f / back_height);

        Destroy(material);
        material = new Material(Shader.Find("Custom/CombineTextures"));
        material.SetTexture("_TextureBack", back_tex);
        material.SetTexture("_TextureFront", back_car_tex);
        material.SetTextureScale("_TextureFront", scale);
        material.SetTextureOffset("_TextureFront", offset);

        RenderTexture render_tex_3 = new RenderTexture(back_width, back_height, 24);
        RenderTexture.active = render_tex_3;
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.Blit(null, render_tex_3, material);

        Texture2D result_tex = new Texture2D(render_tex_3.width, render_tex_3.height, TextureFormat.ARGB32, false);
        result_tex.ReadPixels(new Rect(0, 0, render_tex_3.width, render_tex_3.height), 0, 0, false);
        result_tex.Apply();

        RenderTexture.active = null;

        // The render textures, intermediate textures and the material are released; result_tex
        // belongs to mImages until DestroyTextures runs.
        Destroy(material);
        Destroy(render_tex_3);
        Destroy(render_tex_2);
        Destroy(render_back_tex);
        Destroy(back_tex);
        Destroy(back_car_tex);

        return result_tex;
    }

    /// <summary>
    /// Title and text get the game URL for the current network. For VK without an app album, a
    /// confirmation window is shown with this method as its callback, and the method returns early
    /// so mImages stays for that retry. Networks not handled here upload nothing but still free the
    /// textures. Without an initialized network, nothing is posted or freed.
    /// </summary>
    private void PostImages()
    {
        Debug.Log("[PhotoMagazine] All images are ready. Trying to post");

        if (SocialNetwork.Initialized)
        {
            string url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
            mPostTitle = LocaleManager.GetString("PHOTO_MAGAZINE_POST_TITLE").Replace("%game_url%", url);
            mPostText = LocaleManager.GetString("PHOTO_MAGAZINE_POST_TEXT").Replace("%game_url%", url);

            if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
            {
                if ((SocialNetwork.Provider as VKProvider).AppPhotoAlbumID > 0)
                {
                    (SocialNetwork.Provider as VKProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
                }
                else
                {
                    VKCreatePhotoAlbumConfirmWindow.callback = PostImages;
                    VKCreatePhotoAlbumConfirmWindow.Show();
                    return;
                }
            }
            else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
            {
                (SocialNetwork.Provider as FacebookProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
            }
            else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
            {
                (SocialNetwork.Provider as OdnoklassnikiProvider).UploadImagesToAppAlbumAndWallPost(mImages.ToArray(), mPostText, mPostTitle, mPostText);
            }

            DestroyTextures();
        }
    }

    /// <summary>
    /// While an Odnoklassniki widget is active, freeing is retried every 2 s; Invoke finds the
    /// method by name, so the string must match it.
    /// </summary>
    private void DestroyTextures()
    {
        if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) && OKWidgets.HasActiveWidget())
        {
            Invoke("DestroyTextures", 2.0f);
            return;
        }

        foreach (Texture2D tex in mImages)
        {
            Destroy(tex);
        }
        mImages.Clear();
        mImages = null;
    }
}
