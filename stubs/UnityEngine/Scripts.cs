// Stand-in for the two engine-supplied scripts that the project uses, MouseLook and
// CharacterMotor, in the global namespace as the engine ships them.
using UnityEngine;

public class MouseLook : MonoBehaviour
{
    public float sensitivityX = 15f;
    public float sensitivityY = 15f;
    public float currentAimRacio = 1f;

    void Update()
    {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x - Input.GetAxis("Mouse Y") * sensitivityY * currentAimRacio,
            angles.y + Input.GetAxis("Mouse X") * sensitivityX * currentAimRacio, angles.z);
    }
}

public class CharacterMotor : MonoBehaviour
{
    public Vector3 inputMoveDirection = Vector3.zero;
    public bool inputJump;
    public bool inputWalk;
}
