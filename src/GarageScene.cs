/*
 * Shows a car picture for one garage view by loading body, wheel and vinyl images and compositing
 * them through a shader into a render texture. OnGameEvent filters events by this view's sceneType
 * and the shared ListGUI.curScene, stores the changed IDs and starts loads. Each load callback
 * stores its DataImage and calls CheckImages, which draws only once all three hold textures. The
 * hood flow runs SetUnderhood, CarOpenLoaded and then EndMoving, with the static underSet,
 * openCarImage and animation lock shared by every instance. The car shop view shows one shop image
 * per model instead.
 */
using UnityEngine;
using System;
using CyroNor.TunerLife;

public class GarageScene : GameEvent
{
	/// <summary>
	/// Set true when the CarUnder view draws its picture, and cleared by EndMoving or by ListGUI on
	/// any screen but Main. While it is true, the Main view shows openCarImage instead of
	/// compositing.
	/// </summary>
	public static bool underSet = false;
	public static bool raceFinished = false;
	/// <summary>
	/// Holds the open-hood texture from the last CarOpenLoaded, so the Main view can show it again
	/// while underSet is true.
	/// </summary>
	public static Texture2D openCarImage = null;

	public GarageSceneType sceneType;
	/// <summary>
	/// View name put into the body and wheel sprite paths.
	/// </summary>
	public string carView;
	public SpriteRenderer textureBack;
	public UITexture textureCar;
	public UITexture textureWheels;
	public UITexture textureVinyls;
	public UITexture textureGraffiti;
	public UITexture textureGraffitiMask;
	public TweenAlpha carAlpha;
	public GameObject iconLoading;
	public UIPlaySound soundOpenHood;
	public UIPlaySound soundCloseHood;
	/// <summary>
	/// A fresh DataImage with no texture marks a pending load, and CheckImages waits until all
	/// three hold textures.
	/// </summary>
	DataImage imageCar;
	DataImage imageVinyls;
	DataImage imageWheels;
	Texture2D mGarageFrontBackTexture = null;
	RenderTexture mCarRenderTexture = null;
	/// <summary>
	/// %model% is replaced by modelID and the result appended to AppConfig.ClientPath, e.g. model
	/// 12 gives "cars/12/shop.png".
	/// </summary>
	const string CARSHOP_IMAGE_PATH = "cars/%model%/shop.png";
	const string IMAGE_PATH = "upload/custom/%image%.png";
	Player player;
	DC_ShopCar carShop;
	DC_CarData carGarage;
	/// <summary>
	/// Set only by a car shop selection. LoadImage does nothing while it is 0.
	/// </summary>
	int modelID;
	int colorID;
	int vinylID;
	int wheelID;
	bool vinylSet;
	bool show;
	/// <summary>
	/// Static so that every view shares one lock; SetUnderhood and SetFront set it, and EndMoving
	/// or the closed car's picture clears it.
	/// </summary>
	private static bool mUnderhoodAnimationIsPlaying = false;

	void Start ()
	{
		if (sceneType == GarageSceneType.Main)
			mGarageFrontBackTexture = textureBack.sprite.texture;

		// On these screens the loader fade is hidden here at start instead of after a car image
		// callback.
		if (ListGUI.curScene == GarageSceneType.Chat || ListGUI.curScene == GarageSceneType.Party || ListGUI.curScene == GarageSceneType.Lottery)
		{
			GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
		}

		if (textureGraffiti != null)
		{
			// The graffiti holder stays hidden until OnGraffitiImageLoaded turns it on.
			textureGraffiti.transform.parent.gameObject.SetActive(false);
		}
	}

	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.CarCurrentUpdated:
				// Only the view matching the current screen reacts, and never the car shop.
				// Afterwards it re-raises GraffitiUpdate, which only the Garage view handles.
				if (sceneType != ListGUI.curScene) break;
				if (sceneType == GarageSceneType.CarShop) break;
				CheckCarImage((DC_CarData)args[0]);
				if (Player.curFriend != null)
					GameEventDispatcher.GameEvent(ClientEvent.FriendGarageEnter);
				GameEventDispatcher.GameEvent(ClientEvent.GraffitiUpdate);
				break;

			case ClientEvent.CarShopCarSelect:
				if (sceneType != GarageSceneType.CarShop) break;
				// Reselecting the same shop car id is ignored. A different listing with the same
				// carID keeps the image already shown, because LoadCarShopImage runs only when the
				// model changes.
				if (carShop != null && carShop.id == ((DC_ShopCar)args[0]).id)
					break;
				// Dropping the garage record makes CheckCarImage start from a new one next time.
				carGarage = null;
				carShop = (DC_ShopCar)args[0];
				if (modelID != carShop.attrs.carID)
				{
					modelID = carShop.attrs.carID;
					LoadCarShopImage();
				}
				break;

			case ClientEvent.StylingColorView:
				if (sceneType != GarageSceneType.Styling) break;
				// A repeated color is ignored. A new color reloads only the body, and CheckImages
				// recomposites it with the kept wheels and vinyl.
				if (colorID == (int)args[0]) break;
				colorID = (int)args[0];
				LoadCarImage();
				break;

			case ClientEvent.StylingDiskView:
				if (sceneType != GarageSceneType.Styling) break;
				if (wheelID == (int)args[0]) break;
				wheelID = (int)args[0];
				LoadWheelImage();
				break;

			case ClientEvent.GraffitiUpdate:
				if (sceneType != GarageSceneType.Garage) break;
				if (textureGraffiti == null)
					return;
				LoadGraffitiImage();
				break;
		}
	}

	/// <summary>
	/// A different model replaces the cached record and reloads all three layers. The same model
	/// reloads only the layers whose color, disk or vinyl ID changed. For example, with the same
	/// model and diskID going from 3 to 5, only the wheels reload. CheckImages then redraws with
	/// the body and vinyl already held.
	/// </summary>
	void CheckCarImage(DC_CarData newCar)
	{
		// With no car or no target widget there is nothing to draw, so the fade is hidden here to
		// keep it from staying up.
		if (newCar == null || textureCar == null)
		{
			GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
			return;
		}

		if (carGarage == null)
			carGarage = new DC_CarData();

		if (carGarage.modelID != newCar.modelID)
		{
			// Stores the caller's object itself, so the field copies in the else branch write into
			// that same object.
			carGarage = newCar;
			colorID = newCar.colorID;
			wheelID = newCar.diskID;
			LoadCarImage();
			LoadWheelImage();
			LoadVinylImage();
		}
		else
		{
			if (carGarage.colorID != newCar.colorID)
			{
				carGarage.colorID = newCar.colorID;
				colorID = newCar.colorID;
				LoadCarImage();
			}
			if (carGarage.diskID != newCar.diskID)
			{
				carGarage.diskID = newCar.diskID;
				wheelID = newCar.diskID;
				LoadWheelImage();
			}
			if (carGarage.vinylID != newCar.vinylID)
			{
				// vinylSet is copied only when the vinyl ID changes.
				carGarage.vinylSet = newCar.vinylSet;
				carGarage.vinylID = newCar.vinylID;
				LoadVinylImage();
			}
		}
	}

	void LoadCarImage()
	{
		// Emptying imageCar before the load keeps CheckImages from compositing a stale body with
		// newly loaded layers.
		imageCar = new DataImage();
		string url = AppConfig.GetCarSpritePath(carGarage.modelID, carView, colorID, false);
		ImageLoader.Load(url, CarImageLoaded);
	}

	void CarImageLoaded(DataImage data)
	{
		imageCar = data;
		CheckImages();
	}

	void LoadWheelImage()
	{
		imageWheels = new DataImage();
		// Only these views load wheels from a file. The others get a 2x2 placeholder so the
		// texture check in CheckImages passes.
		if (sceneType == GarageSceneType.CarAngle || sceneType == GarageSceneType.CarSide || sceneType == GarageSceneType.Styling || sceneType == GarageSceneType.VinylsSide || sceneType == GarageSceneType.VinylsAngle || sceneType == GarageSceneType.VinylsFront)
		{
			string url = AppConfig.GetWheelsSpritePath(carGarage.modelID, carView, wheelID, false);
			ImageLoader.Load(url, WheelImageLoaded);
		}
		else
			imageWheels.texture = new Texture2D(2,2);
	}

	void WheelImageLoaded(DataImage data)
	{
		imageWheels = data;
		CheckImages();
	}

	void LoadVinylImage()
	{
		imageVinyls = new DataImage();
		// With no vinyl, or on the under view, the empty texture comes from Resources at once,
		// with no callback.
		if (carGarage.vinylSet == false || sceneType == GarageSceneType.CarUnder)
		{
			imageVinyls.texture = Resources.Load<Texture2D>("UI/Materials/empty");
			return;
		}
		// Front views share 2, angle views 3 and side views 4. Any other scene type keeps 0.
		int type = 0;
		switch (sceneType)
		{
			case GarageSceneType.CarFront: type = 2; break;
			case GarageSceneType.CarAngle: type = 3; break;
			case GarageSceneType.CarSide: type = 4; break;
			case GarageSceneType.Styling: type = 4; break;
			case GarageSceneType.VinylsSide: type = 4; break;
			case GarageSceneType.VinylsAngle: type = 3; break;
			case GarageSceneType.VinylsFront: type = 2; break;
		}
		DC_User user = null;
		// The vinyl belongs to the friend whose garage is shown, or else to the player.
		if (Player.curFriend == null)
			user = Player.Data;
		else
			user = Player.curFriend;
		string url = AppConfig.GetVinylImagePath(user.userInfo.infoUID.ToString(), carGarage.vinylID, type);
		ImageLoader.Load(url, VinylImageLoaded);
	}

	void VinylImageLoaded(DataImage data)
	{
		imageVinyls = data;
		CheckImages();
	}

	/// <summary>
	/// Called after every layer load. It returns until all three DataImages exist and hold
	/// textures.
	/// </summary>
	void CheckImages()
	{
		if (imageCar == null || imageVinyls == null || imageWheels == null)
			return;
		if (imageCar.texture == null || imageVinyls.texture == null || imageWheels.texture == null)
			return;

		textureVinyls.gameObject.SetActive(false);
		textureWheels.gameObject.SetActive(false);

		// On Main with the hood open, this shows the open-hood image and plays the scale tween
		// back to its start.
		if (underSet && (sceneType == GarageSceneType.Main))
		{
			textureCar.mainTexture = openCarImage;
			GetComponent<TweenScale>().PlayReverse();
			GetComponent<TweenScale>().ResetToBeginning();
		}
		else
		if (sceneType == GarageSceneType.CarUnder)
		{
			textureCar.mainTexture = imageCar.texture;
			underSet = true;
		}
		else
		{
			Material material;
			// Main uses a shader without a wheel slot. Every other view passes the wheel texture.
			if (sceneType == GarageSceneType.Main)
				material = new Material(Shader.Find("Custom/GarageCarNoWheels2"));
			else
			{
				material = new Material(Shader.Find("Custom/GarageCar2"));
				material.SetTexture("_WheelTexture", imageWheels.texture);
			}
			material.SetTexture("_BodyTexture", imageCar.texture);
			material.SetTexture("_VinylTexture", imageVinyls.texture);
			// The composite matches the body texture's size. It is cleared to transparent and then
			// blitted through the material. RenderTexture.active is reset so later drawing does
			// not land in it. The material can go at once because the result lives in the texture.
			RenderTexture renderTexture = new RenderTexture(imageCar.texture.width, imageCar.texture.height, 24);
			RenderTexture.active = renderTexture;
			GL.Clear(true, true, new Color(0,0,0,0));
			Graphics.Blit(null, renderTexture, material);
			RenderTexture.active = null;
			Destroy(material);

			textureVinyls.gameObject.SetActive(false);
			textureWheels.gameObject.SetActive(false);

			// The previous composite is no longer shown, also after the hood was opened.
			if (mCarRenderTexture != null)
				Destroy(mCarRenderTexture);
			mCarRenderTexture = renderTexture;
			textureCar.mainTexture = renderTexture;
			// A finished composite releases the hood lock, so SetUnderhood and SetFront accept
			// input again.
			mUnderhoodAnimationIsPlaying = false;
		}

		GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
	}

	void LoadCarShopImage()
	{
		// The spinner shows only when the fade panel is fully transparent, because otherwise the
		// fade already covers the screen.
		if (FindObjectOfType<LoaderFade>().panel.alpha == 0)
			iconLoading.SetActive(true);
		string url = AppConfig.ClientPath + CARSHOP_IMAGE_PATH.Replace("%model%", modelID.ToString());
		ImageLoader.Load(url, CarShopImageLoaded);
	}

	void CarShopImageLoaded(DataImage data)
	{
		iconLoading.SetActive(false);
		textureCar.mainTexture = data.texture;
		GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
	}

	/// <summary>
	/// Ignored while the lock is set. imageCar is left empty because CarOpenLoaded does not store
	/// into it, so CheckImages does nothing until the body is loaded again.
	/// </summary>
	public void SetUnderhood()
	{
		if (mUnderhoodAnimationIsPlaying) { return; }
		mUnderhoodAnimationIsPlaying = true;

		iconLoading.SetActive(true);

		imageCar = new DataImage();
		string url = AppConfig.GetCarSpritePath(carGarage.modelID, "open", colorID, false);
		ImageLoader.Load(url, CarOpenLoaded);
	}

	/// <summary>
	/// Keeps the open texture in the static field so the Main view can redisplay it, then plays the
	/// scale tween forward.
	/// </summary>
	void CarOpenLoaded(DataImage data)
	{
		soundOpenHood.Play();
		iconLoading.SetActive(false);
		textureCar.mainTexture = data.texture;
		textureVinyls.gameObject.SetActive(false);
		openCarImage = data.texture;
		GetComponent<TweenScale>().PlayForward();
	}

	/// <summary>
	/// Always clears the lock. If the under view had been shown, this closes the hood by redrawing
	/// and hiding the fade. Otherwise it asks for the CarUnder view.
	/// </summary>
	public void EndMoving()
	{
		GarageScene.mUnderhoodAnimationIsPlaying = false;
		if (underSet)
		{
			soundCloseHood.Play();
			underSet = false;
			CheckImages();
			GameEventDispatcher.GameEvent(ClientEvent.LoaderFadeHide);
		}
		else
		{
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarUnder);
		}
	}

	/// <summary>
	/// Locks and requests the front view. The lock is released when a composite finishes in
	/// CheckImages.
	/// </summary>
	public void SetFront()
	{
		if (mUnderhoodAnimationIsPlaying) { return; }
		mUnderhoodAnimationIsPlaying = true;
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}

	public void LoadImage()
	{
		// Skips when the car is already fully faded in, or when no shop model has been set.
		if (carAlpha.alpha == 1 || modelID == 0)
			return;

		if (sceneType == GarageSceneType.CarShop)
			LoadCarShopImage();
		else
			LoadCarImage();
	}

	void LoadGraffitiImage()
	{
		if (player == null)
			player = FindObjectOfType<Player>();
		// The friend's UID wins over the player's. Files are grouped by UID/10000, e.g. UID 123456
		// gives "12/123456_0". The anti-cache suffix forces a fresh download.
		int UID = (Player.curFriend != null) ? Player.curFriend.userInfo.infoUID : player.userInfo.infoUID;
		string path = Mathf.FloorToInt(UID / 10000) + "/" + UID + "_0";
		string url = AppConfig.UploadServerAddress + IMAGE_PATH.Replace("%image%", path) + Global.AntiCacheURLSuffix;
		ImageLoader.Load(url, OnGraffitiImageLoaded, textureGraffiti, true);
	}

	/// <summary>
	/// The owner's drawing shows when there is one.
	/// </summary>
	void OnGraffitiImageLoaded(DataImage data)
	{
		textureGraffiti.transform.parent.gameObject.SetActive(true);
		textureGraffiti.gameObject.SetActive(data.texture != null);
	}

	/// <summary>
	/// Downloads through WWW and registers the loader with LoadingAdd. On success it destroys the
	/// widget's old texture, swaps in the new one, sizes the widget to it and fades the car in. On
	/// error it hides the widget.
	/// </summary>
	System.Collections.IEnumerator WaitForLoadTexture(string url, UITexture uiTexture)
	{
		WWW loader = new WWW(url);
		GameEventDispatcher.GameEvent(ClientEvent.LoadingAdd, loader);
		yield return loader;
		if (loader.error == null)
		{
			Texture2D texture = new Texture2D(2, 2);
			loader.LoadImageIntoTexture(texture);
			loader.Dispose();
			DestroyImmediate(uiTexture.mainTexture, true);
			uiTexture.mainTexture = texture;
			uiTexture.width = texture.width;
			uiTexture.height = texture.height;
			uiTexture.gameObject.SetActive(true);
			if (carAlpha != null && uiTexture == textureCar)
				carAlpha.PlayForward();
		}
		else
		{
			uiTexture.gameObject.SetActive(false);
			Debug.Log(new string[] { "Error loader :" + url });
		}
	}

	public void GraffitiEditShow()
	{
		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditShow);
	}
}
