/*
 * Each frame looks for a networked item pickup in front of this transform and shows its name and
 * stack count on screen. It sends a pickup request when Interact is newly pressed.
 */
using UnityEngine;
using Assets.Scripts.Database;
using Assets.Scripts.Network;

public class PlayerInteract : MonoBehaviour
{
    GameObject _currentTargetGameObject;
    bool _lastButtonInteract;

    string _textAtShow = string.Empty;
	void Start()
	{
		
	}

    void Update()
	{
        _currentTargetGameObject = null;

        var hit = new RaycastHit();

        if (Physics.Raycast(transform.position, transform.forward, out hit, 6.0f))
        {
            // The ray reaches 6 units, but a hit counts only if it is within 3 units of the parent
            // and its tag contains ItemObjectNetwork.
            if (Vector3.Distance(hit.transform.position, transform.parent.position) < 3 && hit.transform.tag.Contains("ItemObjectNetwork"))
            {
                _currentTargetGameObject = hit.transform.gameObject;
            
                var itemPickup = _currentTargetGameObject.GetComponent<ItemPickup>();
                var item = Databases.ItemsDB.GetItemById(itemPickup.ItemSlot.ItemID);

                // The text is set only when the database returns an item whose ID matches the
                // slot's; a stack of 1 shows no count, and a stack of 5 adds " (x5)".
                if (item.ID == itemPickup.ItemSlot.ItemID)
                {
                    _textAtShow = "Pickup " + item.Name;

                    if (itemPickup.ItemSlot.Stack > 1)
                    {
                        _textAtShow += " (x" + itemPickup.ItemSlot.Stack + ")";
                    }
                }
                else
                {
                    _textAtShow = string.Empty;
                }
            }
        }

	    // Comparing with last frame's button state sends one request per press instead of one per
	    // frame the button is held.
	    if (_currentTargetGameObject && _currentTargetGameObject.tag.Contains("ItemObjectNetwork") && Input.GetButton("Interact") && !_lastButtonInteract)
	    {
            PacketsManager.SendPickUpDropItem(_currentTargetGameObject.name);
        }

        _lastButtonInteract = Input.GetButton("Interact");
	}

    void OnGUI()
    {
        if (_currentTargetGameObject)
        {
            var xy = camera.WorldToScreenPoint(_currentTargetGameObject.transform.position);

            // Screen points count y upward while GUI rectangles count it downward, so y is flipped
            // and the label raised 200 pixels.
            GUI.Label(new Rect(xy.x, Screen.height - xy.y - 200, 200, 200), _textAtShow);
        }
    }
}
