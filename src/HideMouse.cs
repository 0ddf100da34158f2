using UnityEngine;

public class HideMouse : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        // Hidden when this object starts; nothing here shows the cursor again.
        Screen.showCursor = false;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
