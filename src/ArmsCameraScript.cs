/*
 * Every frame, copies the main camera's field of view onto this camera.
 */
using UnityEngine;

public class ArmsCameraScript : MonoBehaviour
{
    public Transform MainCamera;

    void Start()
    {

    }

    void Update()
    {

        if (MainCamera)
        {
            camera.fieldOfView = MainCamera.camera.fieldOfView;
        }

    }
}
