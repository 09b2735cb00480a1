/*
 * Pulses a CanvasGroup's alpha as |sin(2t)|, going from 0 to 1 and back once every π/2 seconds,
 * about 1.57 s.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]

public class AttentionFlash : MonoBehaviour
{
    #region Flash Border Flashing Information
    Color localColor;

    CanvasGroup item;
    #endregion

    // Use this for initialization
    void Start()
    {
        item = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        item.alpha = Mathf.Abs(Mathf.Sin(Time.time * 2));
    }

}
