using UnityEngine;
using Assets.Scripts.Database;
using Assets.Scripts.Network;

public class PlayerInteract : MonoBehaviour
{
    GameObject CurentTargetGameObject;
    bool _lastButtonInteract;

    string _textAtShow = string.Empty;
	void Start()
	{
		
	}

    void Update()
	{
        CurentTargetGameObject = null;

        var hit = new RaycastHit();

        if (Physics.Raycast(transform.position, transform.forward, out hit, 6.0f))
        {
            if (Vector3.Distance(hit.transform.position, transform.parent.position) < 3 && hit.transform.tag.Contains("ItemObjectNetwork"))
            {
                CurentTargetGameObject = hit.transform.gameObject;
            
                var itemPickup = CurentTargetGameObject.GetComponent<ItemPickup>();
                var item = Databases.ItemsDB.GetItemById(itemPickup.ItemSlot.ItemID);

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

	    if (CurentTargetGameObject && CurentTargetGameObject.tag.Contains("ItemObjectNetwork") && Input.GetButton("Interact") && !_lastButtonInteract)
	    {
            PacketsManager.SendPickUpDropItem(CurentTargetGameObject.name);
        }

        _lastButtonInteract = Input.GetButton("Interact");
	}

    void OnGUI()
    {
        if (CurentTargetGameObject)
        {
            var xy = camera.WorldToScreenPoint(CurentTargetGameObject.transform.position);

            GUI.Label(new Rect(xy.x, Screen.height - xy.y - 200, 200, 200), _textAtShow);
        }
    }
}
