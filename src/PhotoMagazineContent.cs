/*
 * Magazine page with the viewer's name, an editable quote and a disabled camera that can render
 * the page to a texture. Start fills in the name and picks a random localized quote. TakeShot
 * sizes the camera through PhotoMagazineCameraSize, renders once into a RenderTexture, copies the
 * pixels to a new Texture2D and disables the camera again.
 */
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;

public class PhotoMagazineContent : MonoBehaviour
{
    public UILabel input_label;
    public UILabel cite_label;
    public UISprite background;
    private const int QUOTES_COUNT = 3;

    public Camera mCamera;
    private PhotoMagazineCameraSize cameraSizeController;

    private void Start()
    {
        mCamera.enabled = false;
        cameraSizeController = mCamera.gameObject.GetComponent<PhotoMagazineCameraSize>();

        if (SocialNetwork.Initialized && SocialNetwork.ViewerProfile != null)
        {
            transform.SetLabelText("User Name", SocialNetwork.ViewerProfile.first_name + "\n" + SocialNetwork.ViewerProfile.last_name + ":");
        }

        // Random.Range with integers excludes the upper bound, so only quotes 1 and 2 can be
        // picked.
        int quote_index = UnityEngine.Random.Range(1, QUOTES_COUNT);
        string cite_text = LocaleManager.GetString("PHOTO_MAGAZINE_QUOT_" + quote_index);
        input_label.text = cite_label.text = cite_text;
    }

    public void UpdateCiteLabel()
    {
        cite_label.text = input_label.text;
    }

    public Texture2D TakeShot()
    {
        if (cameraSizeController != null)
        {
            cameraSizeController.UpdateSize();
        }
        // The pixel size comes from the rect UpdateSize just set. The rect is then reset to full
        // so the render fills a RenderTexture of exactly that size.
        int width = (int)mCamera.pixelRect.width;
        int height = (int)mCamera.pixelRect.height;

        mCamera.rect = new Rect(0, 0, 1, 1);

        RenderTexture render_tex = new RenderTexture(width, height, 24);

        mCamera.enabled = true;
        mCamera.targetTexture = render_tex;
        mCamera.Render();

        RenderTexture.active = render_tex;

        Texture2D rendered_texture = new Texture2D(render_tex.width, render_tex.height, TextureFormat.RGB24, false);
        rendered_texture.ReadPixels(new Rect(0, 0, render_tex.width, render_tex.height), 0, 0);
        rendered_texture.Apply(false);

        RenderTexture.active = null;
        mCamera.targetTexture = null;
        mCamera.enabled = false;
        Destroy(render_tex);

        // The caller owns the returned texture; only the RenderTexture is destroyed here.
        return rendered_texture;
    }
}
