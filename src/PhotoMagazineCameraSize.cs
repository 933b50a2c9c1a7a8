/*
 * Shrinks the attached camera's viewport to the screen-space rectangle between two corner
 * transforms, anchored at the bottom-left. Update keeps retrying each frame, and turns the
 * component off as soon as both corners exist.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PhotoMagazineCameraSize : MonoBehaviour
{

    private Camera mCamera;
    public Transform corner1;
    public Transform corner2;

    void Awake()
    {
        mCamera = GetComponent<Camera>();
        enabled = false;
    }

    void Update()
    {
        enabled = !UpdateSize();
    }

    public bool UpdateSize()
    {
        if (corner1 != null && corner2 != null)
        {
            Vector3 v1, v2;

            v1 = mCamera.WorldToViewportPoint(corner1.position);
            v2 = mCamera.WorldToViewportPoint(corner2.position);
            // Viewport coordinates depend on the camera rect, so the corners are measured again
            // after this first resize. The second rect's height is capped at 1.
            mCamera.rect = new Rect(0, 0, Mathf.Abs(v2.x - v1.x), Mathf.Abs(v2.y - v1.y));

            v1 = mCamera.WorldToViewportPoint(corner1.position);
            v2 = mCamera.WorldToViewportPoint(corner2.position);
            mCamera.rect = new Rect(0, 0, Mathf.Abs(v2.x - v1.x), Mathf.Min(1, Mathf.Abs(v2.y - v1.y)));

            return true;
        }
        return false;
    }

}
