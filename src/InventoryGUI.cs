/*
 * Draws the player's inventory with IMGUI. Each Update copies PlayerInventory.InventoryGUIContent
 * into Items, and OnGUI draws the first BarItemCount items as a hotbar centred along the bottom of
 * the screen. While the bag is open, it draws the rest in a draggable, scrolling window. Each
 * slot's screen-space Rect is kept in _gridsRect by item index, so DragAndDropMouse can turn a
 * press and release into PlayerInventory.MoveItem or DropItem. Button results go into
 * _gridsButtonClick, which ButtonClick reads from inside the window; there a middle click sends a
 * split-stack request.
 */
using UnityEngine;
using Assets.Scripts.Player;
using Assets.Scripts.Network;

public class InventoryGUI : MonoBehaviour
{
    /// <summary>
    /// Chosen once in OnGUI and then reused: the inspector style when enabled, otherwise a copy of
    /// the skin's button style.
    /// </summary>
    private GUIStyle _styleButton;

    private bool _isShowBag;
    /// <summary>
    /// Holds the Inventory button state from the previous frame, so the toggle acts only on the
    /// press edge.
    /// </summary>
    private bool _buttonInventoryLastStat;
    private Rect _dragWindowPosition;
    private Vector2 _bagScrollPosition = Vector2.zero;
    private int _gridValue = -1;
	private Vector2 _gridSize;
    /// <summary>
    /// Indexed like Items; each entry holds a slot's rect in GUI screen coordinates.
    /// </summary>
    private Rect[] _gridsRect;
	private bool[] _gridsButtonClick;
	private bool _mouseDown = false;
	/// <summary>
	/// Index of the item being dragged, or -1 when nothing is held.
	/// </summary>
	private int _mouseGridSelected = -1;
	
    public bool UseGuiStyleButton = false;
    public GUIStyle GuiStyleButton;
    public Texture InventoryWindow;
    public Texture CloseIcon;
    public GUIContent[] Items;
    public string InventoryName = "Inventory";
    public Vector2 ItemSize = new Vector2(50, 50);
    public Vector2 WindowPosition = new Vector2(10, 10);
    public Vector2 WindowSize = new Vector2(350 + 10, 330 + 30);
    public Vector2 ClosePosition = new Vector2(340, 4);
    public Vector2 CloseSize = new Vector2(12, 12);
    public Vector2 GridPosition = new Vector2(22 , 0);
    public Vector2 ScrollPosition = new Vector2(0, 30);
    public Vector2 ScrollSize = new Vector2(353f, 318.6f);
    public bool CanRemove = true;

    public int BarItemCount = 6;
    public float BarSizeBetweenItem = 10;

    void Start()
    {
        _dragWindowPosition = new Rect(WindowPosition.x, WindowPosition.y, WindowSize.x, WindowSize.y);
    }

    void Update()
    {
        // Items is replaced every frame, so items assigned in the inspector are overwritten.
        Items = PlayerInventory.InventoryGUIContent;

        if (Input.GetButton("Inventory"))
        {
            // This is true only on the first held frame, so holding the button toggles the bag
            // once. The cursor is shown exactly while the bag is open.
            if (Input.GetButton("Inventory") != _buttonInventoryLastStat)
            {
                _isShowBag = !_isShowBag;
                Screen.showCursor = _isShowBag;
            }
        }

        _buttonInventoryLastStat = Input.GetButton("Inventory");
    }

    void OnGUI()
    {
        if (Items == null) return;

        // Both per-slot arrays are rebuilt whenever the item count changes, which also clears the
        // stored rects and clicks.
        if (_gridsButtonClick == null || _gridsButtonClick.Length != Items.Length)
        {
            _gridsButtonClick = new bool[Items.Length];
        }

        if (_gridsRect == null || _gridsRect.Length != Items.Length)
        {
            _gridsRect = new Rect[Items.Length];
        }

        if (_styleButton == null)
        {
            if (GuiStyleButton != null && UseGuiStyleButton)
            {
                _styleButton = GuiStyleButton;
            }
            else
            {
                // GUI.skin is only usable inside OnGUI, which is why the style is built here
                // rather than in Start.
                _styleButton = new GUIStyle(GUI.skin.button);
            }
        }



        // Example with ItemSize 50, six slots and a gap of 10: the total is 6*50 + 5*10 = 350. At
        // a width of 1280 the bar starts at 640 - 175 = 465, and slot 2 sits at 465 + 100 + 20 =
        // 585. Each slot's top is at Screen.height - 60.
        float totalItemBarSize = ItemSize.x*BarItemCount + BarSizeBetweenItem*(BarItemCount - 1);
        int halfScreenWidth = Screen.width/2;
        float barPositionX = halfScreenWidth - totalItemBarSize/ 2;

        for (int i = 0; i < Items.Length && i < BarItemCount; i++)
        {
            float gridPositionX = barPositionX + i*ItemSize.x;
            if (i > 0)
            {
                gridPositionX += i*BarSizeBetweenItem;
            }
            Rect newRect = new Rect(gridPositionX,Screen.height - ItemSize.y - BarSizeBetweenItem, ItemSize.x, ItemSize.y);
            _gridsRect[i] = newRect;
            _gridsButtonClick[i] = GUI.Button(newRect, Items[i],_styleButton);
        }

        // While the bag is hidden, this zeroes the stored rects from index BarItemCount - 1
        // upward. A zero-size Rect contains no mouse point.
        if (!_isShowBag)
        {
            for (int i = BarItemCount - 1; i < Items.Length; i++)
            {
                _gridsRect[i] = new Rect(0, 0, 0, 0);
            }
        }

        // The window and dragging exist only when there are more items than the bar holds.
        if (_isShowBag && Items.Length > BarItemCount)
        {
            _dragWindowPosition = new Rect(_dragWindowPosition.x, _dragWindowPosition.y, WindowSize.x, WindowSize.y);
            // GUI.Window returns the rect as moved by GUI.DragWindow, so the result must be
            // written back for the position to persist.
            _dragWindowPosition = GUI.Window(0, _dragWindowPosition, ShowInventoryWindow, InventoryName);
            DragAndDropMouse();
        }
    }

    void ShowInventoryWindow(int windowId)
    {
        if (!_isShowBag) return;

        // Example: ScrollSize.x 353 leaves 318, floored to 300, which is 6 columns of 50. With 20
        // items, 14 sit in the bag, and (20 - 6) / 6 = 2.33 rounds up to 3 rows, a 150-pixel
        // scroll height. The int item count is divided by a float, so the division is not
        // truncated.
        _gridSize = new Vector2(0,0);
        _gridSize.x = ScrollSize.x - 35;
        _gridSize.x = (Mathf.Floor(_gridSize.x / ItemSize.x) * ItemSize.x);
        _gridSize.y = (Mathf.Ceil((Items.Length - BarItemCount) / (_gridSize.x / ItemSize.x)) * ItemSize.y);
        GUI.BeginGroup(new Rect(0, 0, WindowSize.x, WindowSize.y), InventoryWindow);
        if (CloseIcon != null)
        {
            if (GUI.Button(new Rect(ClosePosition.x, ClosePosition.y, CloseSize.x, CloseSize.y), CloseIcon, GUIStyle.none))
            {
                _isShowBag = false;
                Screen.showCursor = false;
            }
        }
        _bagScrollPosition = GUI.BeginScrollView(new Rect(ScrollPosition.x, ScrollPosition.y, ScrollSize.x, ScrollSize.y), _bagScrollPosition, new Rect(0, 0, 0, _gridSize.y));
        float gridColumns = Mathf.Floor(_gridSize.x / ItemSize.x);
        int j = BarItemCount;
        for (int i = j; i < Items.Length; i++)
        {
            // Bag slot i maps to a row and column by its offset from BarItemCount. For example, i
            // = 13 gives offset 7, which is row 1, column 1, drawn at GridPosition plus (50, 50).
            float gridRow = Mathf.Floor((i - j) / gridColumns);
            float gridColumn = (i - j) - (gridRow * gridColumns);
            Rect newRect = new Rect(GridPosition.x + (gridColumn * ItemSize.x),
                GridPosition.y + gridRow * ItemSize.y, ItemSize.x, ItemSize.y);
            _gridsButtonClick[i] = GUI.Button(newRect, Items[i],_styleButton);
            // Stores the slot in screen space by adding the window and scroll-view offsets, so
            // DragAndDropMouse can test it against the mouse position. The scroll offset is
            // subtracted.
            _gridsRect[i] = new Rect(_dragWindowPosition.x + newRect.x + ScrollPosition.x - _bagScrollPosition.x,
                _dragWindowPosition.y +  newRect.y + ScrollPosition.y - _bagScrollPosition.y, newRect.width, newRect.height);
        }

        GUI.EndScrollView();

        // GUI.tooltip holds the tooltip of the control under the mouse. The box is drawn 20 pixels
        // above the cursor.
        if (!string.IsNullOrEmpty(GUI.tooltip))
        {
            Vector2 size = GUI.skin.box.CalcSize(new GUIContent(GUI.tooltip));
            GUI.Box(new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y - 20, size.x, size.y), GUI.tooltip);
        }

        ButtonClick();
        // DragWindow comes after the slots and the close button, so they receive their clicks
        // first, and it makes the whole window a drag handle.
        GUI.DragWindow();
        GUI.EndGroup();
    }

    /// <summary>
    /// Called from OnGUI only while the window is shown, and OnGUI runs several times a frame.
    /// _mouseDown keeps the press and release branches from running more than once per click.
    /// Event.current.mousePosition uses the same top-left-origin space as _gridsRect.
    /// </summary>
    void DragAndDropMouse()
    {
        if (Input.GetMouseButtonDown(0)  && !_mouseDown)
        {
            _mouseDown = true;
            _mouseGridSelected = -1;

            for (var i = 0; i < Items.Length; i++)
            {
                if(_gridsRect[i].Contains(Event.current.mousePosition))
                {
                    // Only a slot with text, a tooltip or an image can be picked up. The first
                    // rect hit ends the search either way.
                    if (!string.IsNullOrEmpty(Items[i].text) ||
                        !string.IsNullOrEmpty(Items[i].tooltip) ||
                        Items[i].image)
                    {
                        _mouseGridSelected = i;
                    }
                    break;
                }
            }

        }
        if (_mouseGridSelected >= 0 && !_gridsRect[_mouseGridSelected].Contains(Event.current.mousePosition))
        {
            // Once the mouse leaves the original slot, a copy of the item follows the cursor.
            GUI.Button(new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, ItemSize.x, ItemSize.y), Items[_mouseGridSelected],_styleButton);
        }

        if (Input.GetMouseButtonUp(0) && _mouseDown)
        {
            _mouseDown = false;
            if (_mouseGridSelected >= 0)
            {
                int gridEndSelected = -1;
                for (var i = 0; i < Items.Length; i++)
                {
                    // There is no break here, so the last matching rect wins as the drop target.
                    if (_gridsRect[i].Contains(Event.current.mousePosition))
                    {
                        gridEndSelected = i;
                    }
                }
                if (gridEndSelected >= 0 && gridEndSelected != _mouseGridSelected)
                {
                    PlayerInventory.MoveItem(_mouseGridSelected, gridEndSelected);
                }

                // Releasing outside every slot and outside the window drops the item when
                // CanRemove is set. Releasing on the same slot does nothing.
                if (CanRemove && gridEndSelected < 0 && !_dragWindowPosition.Contains(Event.current.mousePosition))
                {
                    PlayerInventory.DropItem(_mouseGridSelected);
                }
            }
            _mouseGridSelected = -1;
        }
    }

    /// <summary>
    /// Runs only from the window function, so clicks are handled only while the bag window is
    /// drawn. Event.current.button 2 is the middle button, which sends a split request for slot i.
    /// </summary>
    void ButtonClick()
    {
        if (_gridsButtonClick == null) return;
        for (int i = 0; i < _gridsButtonClick.Length; i++)
        {
            if (_gridsButtonClick[i])
            {
                if (Event.current.button == 0)
                {
                    print("button left click" + i);
                }
                else if (Event.current.button == 1)
                {
                    print("button right click" + i);
                }
                else if (Event.current.button == 2)
                {
                    PacketsManager.SendSplitItemStack(i);
                    print("button middle click" + i);
                }
            }
        }
    }
}
