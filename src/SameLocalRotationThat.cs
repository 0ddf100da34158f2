/*
 * Each frame copies the chosen local Euler axes of SameThat onto this transform and keeps its own
 * value for the other axes. It can then negate all three and rotate the axis order.
 */
using UnityEngine;

public class SameLocalRotationThat : MonoBehaviour {
	public bool X = true;
	public bool Y = true;
	public bool Z = true;

	public bool XToZ; 
    public bool XToY;

	public bool Negative;

	public Transform SameThat;

	// Use this for initialization
	void Start () {
	
    }

	// Update is called once per frame
	void Update () {
		if (SameThat)
		{
			float x;
			if (X)
			{
				x = SameThat.localEulerAngles.x;
			}
			else
			{
				x = transform.localEulerAngles.x;
			}

			float y;
			if (Y)
			{
				y = SameThat.localEulerAngles.y;
			}
			else
			{
				y = transform.localEulerAngles.y;
			}

			float z;
			if (Z)
			{
				z = SameThat.localEulerAngles.z;
			}
			else
			{
				z = transform.localEulerAngles.z;
			}

			if (Negative)
			{
				x = -x;
				y = -y;
				z = -z;
			}

		    // XToZ wins if both flags are set; with x=10, y=20, z=30 it writes (20, 30, 10), and
		    // XToY writes (30, 10, 20).
		    if (XToZ)
		    {
                transform.localEulerAngles = new Vector3(y, z, x);
		    }
            else if (XToY)
            {
                transform.localEulerAngles = new Vector3(z, x, y);
            }
			else
			{
				transform.localEulerAngles = new Vector3(x, y, z);
			}
		}
	}
}
