using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Vector3 target;

    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {
        Transform cameraTransform = RaceControl.I.transform;

        transform.LookAt(transform.position + cameraTransform.rotation * Vector3.forward,
            cameraTransform.rotation * Vector3.up);
    }
}
