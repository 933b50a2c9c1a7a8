/*
 * Captures Screenshot.png on start; GetScreenshotPath combines that file name with the persistent
 * data path.
 */
using System.IO;
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
    public class Utility : MonoBehaviour
    {
        private void Start()
        {
            Application.CaptureScreenshot("Screenshot.png");
        }

        public static string GetScreenshotPath()
        {
            return Path.Combine(Application.persistentDataPath, "Screenshot.png");
        }
    }
}
