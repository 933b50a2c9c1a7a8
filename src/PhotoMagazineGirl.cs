/*
 * Loads a random girl image from the assets path and, once it arrives, adds it as a UITexture
 * child at its native pixel size.
 */
using System;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;

public class PhotoMagazineGirl : MonoBehaviour
{
    private const string GIRL_PATH = "girl/girl_#.png";
    private const int GIRL_COUNT = 5;

    void Start()
    {
        // The upper bound is exclusive, so the index runs from 1 to 4.
        int index = UnityEngine.Random.Range(1, GIRL_COUNT);
        string source = AppConfig.AssetsPath + GIRL_PATH.Replace("#", "" + index);

        SimpleImageLoader.Load(source, OnImageLoaded);
    }

    private void OnImageLoaded(Texture2D loaded_texture)
    {
        // A failed load adds nothing.
        if (loaded_texture == null) return;

        GameObject gm = new GameObject("girl");
        gm.transform.parent = transform;
        gm.transform.localScale = Vector3.one;
        gm.transform.localPosition = Vector3.zero;

        UITexture image_holder = gm.AddComponent<UITexture>();
        image_holder.mainTexture = loaded_texture;
        image_holder.SetDimensions(loaded_texture.width, loaded_texture.height);
    }
}
