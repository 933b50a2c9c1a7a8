/*
 * Builds one car view (front, angle or side) of the logged-in player's car for the photo magazine.
 * Load reads car, colour, wheel and vinyl ids from the player info, shows placeholder textures,
 * and asks the image loader for the body, the wheels (except for the front view) and the vinyl if
 * one is set. Each load callback counts down the pending loads, and Update latches Ready once the
 * count is zero and every needed texture is present.
 */
using System;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;
using Debug = CyroNor.Utils.DebugHTML;

public class PhotoMagazineCar : MonoBehaviour
{
    [Serializable]
    public enum CarView
    {
        Front, Angle, Side
    };

    public CarView view;
    public Sprite textureBack;
    public UITexture textureCar;
    public UITexture textureWheels;
    public UITexture textureVinyl;

    private bool mHasVinyl;
    private bool mReady;
    /// <summary>
    /// A value of -1 means Load never ran, so TexturesLoaded stays false.
    /// </summary>
    private int mAwaitingLoadingTexturesCount = -1;

    private void Start()
    {
        if (CyroNor.TunerLife.Global.Server != null && CyroNor.TunerLife.Global.Server.LoggedIn)
        {
            Load();
        }
    }

    private void Load()
    {
        mReady = false;

        int car_id = (int)CyroNor.TunerLife.Global.Server.Pers.Info["carID"];
        int car_color_id = (int)CyroNor.TunerLife.Global.Server.Pers.Info["carColorID"];
        int car_disk_id = (int)CyroNor.TunerLife.Global.Server.Pers.Info["carDiskID"];
        int car_vinyl_id = (int)CyroNor.TunerLife.Global.Server.Pers.Info["carVinylID"];

        // Front maps to the "close" images with vinyl view index 2, angle to "angle" with index 3,
        // and side to "side" with index 4.
        string view_tag = (view == CarView.Angle) ? "angle" : (view == CarView.Front) ? "close" : "side";
        int vinyl_view_index = (view == CarView.Angle) ? 3 : (view == CarView.Front) ? 2 : 4;

        Texture2D empty_tex = Resources.Load<Texture2D>("UI/Materials/empty");
        textureCar.mainTexture = empty_tex;
        textureWheels.mainTexture = empty_tex;
        textureVinyl.mainTexture = empty_tex;
        textureCar.transform.localPosition = Vector3.zero;
        textureWheels.transform.localPosition = Vector3.zero;
        textureVinyl.transform.localPosition = Vector3.zero;

        // Counts pending loads; for example a side view with a vinyl requests three images, so the
        // counter starts at 3 and each callback lowers it.
        mAwaitingLoadingTexturesCount = 1;

        SimpleImageLoader.Load(AppConfig.GetCarSpritePath(car_id, view_tag, car_color_id, false), OnCarLoaded);
        if (view != CarView.Front)
        {
            mAwaitingLoadingTexturesCount++;
            SimpleImageLoader.Load(AppConfig.GetWheelsSpritePath(car_id, view_tag, car_disk_id, false), OnWheelLoaded);
        }
        if (Convert.ToBoolean(CyroNor.TunerLife.Global.Server.Pers.Info["carVinylSet"]))
        {
            mAwaitingLoadingTexturesCount++;
            mHasVinyl = true;
            SimpleImageLoader.Load(AppConfig.GetVinylImagePath(Convert.ToString(CyroNor.TunerLife.Global.Server.Pers.Info["infoUID"]), car_vinyl_id, vinyl_view_index), OnVinylLoaded);
        }
    }

    private void OnCarLoaded(Texture2D tex)
    {
        mAwaitingLoadingTexturesCount--;
        textureCar.mainTexture = tex;
    }

    private void OnWheelLoaded(Texture2D tex)
    {
        mAwaitingLoadingTexturesCount--;
        textureWheels.mainTexture = tex;
    }

    private void OnVinylLoaded(Texture2D tex)
    {
        mAwaitingLoadingTexturesCount--;
        textureVinyl.mainTexture = tex;
    }

    public bool TexturesLoaded
    {
        get
        {
            // A callback that hands back a null texture leaves its slot null, so the view never
            // reports loaded.
            bool vinyl_ok = !mHasVinyl || textureVinyl.mainTexture != null;
            bool wheel_ok = view == CarView.Front || textureWheels.mainTexture != null;
            return mAwaitingLoadingTexturesCount == 0
                && textureCar.mainTexture != null
                && wheel_ok
                && vinyl_ok;
        }
    }

    public bool Ready
    {
        get { return mReady; }
    }

    private void Update()
    {
        // Ready only ever goes from false to true here; only a new Load resets it.
        if (!mReady && TexturesLoaded)
        {
            mReady = true;
        }
    }
}
