/*
 * At Start, turns on depth texture rendering for the attached camera so that depth-based effects
 * have a texture to read in forward rendering; RequireComponent guarantees a Camera is present.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]

public class EnableCameraDepthInForward : MonoBehaviour
{
    void Start()
    {
        Set();
    }

    void Set()
    {
        // only do something, when the GameObject actually has a Camera attached
        // and when the DepthTextureMode still is in its initial state (None)
        // so when it was not changed by a user or a different effect
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
        {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
