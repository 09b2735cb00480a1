/*
 * Each Update passes a material the object's current position and its positions one and two frames
 * back, so a shader can draw a trail. ExecuteInEditMode makes it run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Smear : MonoBehaviour
{
    Vector3 prevPosition;
    Vector3 prevPosition2;

    public Material Mat;

    // Use this for initialization
    void Start()
    {
        prevPosition = transform.position;
        prevPosition2 = transform.position;

        if (!Mat)
        {
            Mat = GetComponent<Renderer>().material;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!Mat)
            return;

        Mat.SetVector("_Position", transform.position);
        Mat.SetVector("_PrevPosition", prevPosition);
        Mat.SetVector("_PrevPosition2", prevPosition2);

        // The older slot is shifted first; otherwise both history slots would end up holding the
        // same position.
        prevPosition2 = prevPosition;
        prevPosition = transform.position;
    }
}
