/*
 * Lets the player drop a point marker on the middle map and send it to teammates. While the
 * pointer is over the map, OnGUI records its GUI position and shows converted map coordinates, and
 * Update lets letter keys choose the mark mode. A right click places one MarkerMapItem at the
 * pointer, broadcasts a RightClieckMapEvent with robot ID 0, and sends a type-1 MapClickInfo
 * packet. It shares ClientDataManager's allowClick and clickTime cooldown and MapMarkData's
 * recipient list with MouseMove. Update also shows the cooldown and removes the placed marker
 * after 10 seconds.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MouseMoveMap : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
	/// <summary>
	/// Sets the cursor hotspot, caches ClientDataManager and wires the right-click event; this
	/// class subscribes to no notifier events and only sends.
	/// </summary>
	private void Start()
	{
		this.isOnMap = false;
		this.cursorMode = UnityEngine.CursorMode.Auto;
		this.hotSpot = new Vector2(24f, 24f);
		this.m_data = ClientDataManager.Instance;
		this.notifier = new Notifier(ThreadPool.MainLoop);
		this.guiStyleFore = new GUIStyle();
		this.guiStyleFore.normal.textColor = Color.green;
		this.guiStyleFore.alignment = TextAnchor.UpperCenter;
		this.guiStyleFore.wordWrap = true;
		this.curText = "";
		this.curPosition = "";
		this.lastClickItem = null;
		this.mode = MarkMapMode.Flag;
		this.cur_position_x = 0;
		this.cur_position_y = 0;
		this.rightClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonRightClick));
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this.rightClick.Invoke();
		}
	}

	/// <summary>
	/// Acts only while the map is shown, clicking is allowed, and the pointer is over the map. Only
	/// one placed marker exists, so the previous one is destroyed first.
	/// </summary>
	private void ButtonRightClick()
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (!this.m_data.allowClick)
		{
			return;
		}
		if (this.isOnMap)
		{
			if (this.lastClickItem != null)
			{
				UnityEngine.Object.Destroy(this.lastClickItem);
				this.lastClickItem = null;
			}
			// Converts the pointer's screen position through the main camera and sets z to 0
			// before spawning the marker under markitem.
			Vector3 vector = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			vector.z = 0f;
			this.lastClickItem = UnityEngine.Object.Instantiate<GameObject>(this.MapMarkItem, vector, Quaternion.identity, this.markitem.transform);
			this.lastClickItem.GetComponent<MarkerMapItem>().SetIcon(this.mode);
			if (MarkMapMode.Other == this.mode)
			{
				this.lastClickItem.GetComponent<MarkerMapItem>().SetIconText(this.curText);
			}
			this.lastClickItem.GetComponent<MarkerMapItem>().SetPositionText(this.curPosition);
			RightClieckMapEvent rightClieckMapEvent = new RightClieckMapEvent();
			// Robot ID 0 makes every robot icon whose m_id is nonzero clear its mark.
			rightClieckMapEvent.robotid = 0;
			this.notifier.SendEvent(rightClieckMapEvent);
			MapClickInfoNotify mapClickInfoNotify = default(MapClickInfoNotify);
			mapClickInfoNotify.teamid = this.m_data.ClientTeamID;
			if (MapMarkData.Instance.GetOwnSideCount() == 0)
			{
				mapClickInfoNotify.isSendAll = 1;
				mapClickInfoNotify.robotid = new byte[7];
			}
			else
			{
				mapClickInfoNotify.isSendAll = 0;
				mapClickInfoNotify.robotid = new byte[7];
				for (int i = 0; i < MapMarkData.Instance.GetOwnSideCount(); i++)
				{
					mapClickInfoNotify.robotid[i] = (byte)MapMarkData.Instance.GetOwnSideID(i);
				}
			}
			mapClickInfoNotify.type = 1;
			mapClickInfoNotify.mode = (byte)this.mode;
			if (this.mode == MarkMapMode.Other)
			{
				mapClickInfoNotify.ascii = Encoding.ASCII.GetBytes(this.curText)[0];
			}
			else if (this.mode == MarkMapMode.A)
			{
				mapClickInfoNotify.ascii = Encoding.ASCII.GetBytes("A")[0];
			}
			else if (this.mode == MarkMapMode.B)
			{
				mapClickInfoNotify.ascii = Encoding.ASCII.GetBytes("B")[0];
			}
			else if (this.mode == MarkMapMode.I)
			{
				mapClickInfoNotify.ascii = Encoding.ASCII.GetBytes("I")[0];
			}
			// Sends both the raw GUI position recorded by OnGUI, cast to ushort, and the same
			// point converted to map coordinates.
			mapClickInfoNotify.screen_x = (ushort)this.cur_position_x;
			mapClickInfoNotify.screen_y = (ushort)this.cur_position_y;
			mapClickInfoNotify.map_x = this.ChangeXToMap(this.cur_position_x);
			mapClickInfoNotify.map_y = this.ChangeYToMap(this.cur_position_y);
			if (mapClickInfoNotify.isSendAll == 1)
			{
				if (this.m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
				{
					MessageCenter.ShowMiddleRed("成功向全队发送地图标记点");
				}
				else
				{
					MessageCenter.ShowMiddleBlue("成功向全队发送地图标记点");
				}
			}
			else if (this.m_data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
			{
				string recipients = "";
				for (int j = 0; j < MapMarkData.Instance.GetOwnSideCount(); j++)
				{
					recipients += string.Format("R{0}", MapMarkData.Instance.GetOwnSideID(j));
					recipients += " ";
				}
				MessageCenter.ShowMiddleRed(string.Format("成功向{0}发送地图标记点", recipients));
			}
			else
			{
				string recipients = "";
				for (int k = 0; k < MapMarkData.Instance.GetOwnSideCount(); k++)
				{
					recipients += string.Format("B{0}", MapMarkData.Instance.GetOwnSideID(k) - 100);
					recipients += " ";
				}
				MessageCenter.ShowMiddleBlue(string.Format("成功向{0}发送地图标记点", recipients));
			}
			byte[] data = ProtoManager.StructToBytes(mapClickInfoNotify);
			UINetManager.Instance.SendProto(ProtoDef.MapClickInfo, data);
			// Starts the 3-second cooldown and 10-second marker lifetime, clears recipients, and
			// resets the mode and cursor for the next mark.
			this.m_data.allowClick = false;
			this.m_data.clickTime = 3f;
			this.lasttime = 10f;
			this.showmarker = true;
			MapMarkData.Instance.ClearOwnSide();
			this.mode = MarkMapMode.Flag;
			Cursor.SetCursor(this.Cursor_Clump, this.hotSpot, this.cursorMode);
		}
	}

	/// <summary>
	/// Hiding the map clears isOnMap, which disables key handling and right clicks until the
	/// pointer enters again.
	/// </summary>
	private void Update()
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			this.isOnMap = false;
		}
		if (this.isOnMap)
		{
			if (Input.GetKeyDown(KeyCode.A))
			{
				this.curText = "";
				this.mode = MarkMapMode.A;
				Cursor.SetCursor(this.Cursor_A, this.hotSpot, this.cursorMode);
			}
			else if (Input.GetKeyDown(KeyCode.B))
			{
				this.curText = "";
				this.mode = MarkMapMode.B;
				Cursor.SetCursor(this.Cursor_B, this.hotSpot, this.cursorMode);
			}
			else if (Input.GetKeyDown(KeyCode.I))
			{
				this.curText = "";
				this.mode = MarkMapMode.I;
				Cursor.SetCursor(this.Cursor_C, this.hotSpot, this.cursorMode);
			}
			else if (Input.anyKeyDown)
			{
				foreach (KeyCode keyCode in ClientDataManager.Alphabet.Keys)
				{
					if (Input.GetKeyDown(keyCode))
					{
						Cursor.SetCursor(this.cursorArray[keyCode - KeyCode.A], this.hotSpot, this.cursorMode);
						this.curText = ClientDataManager.Alphabet[keyCode];
						this.mode = MarkMapMode.Other;
					}
				}
			}
		}
		if (this.showmarker && this.lasttime > 0f)
		{
			this.lasttime -= Time.deltaTime;
			if (this.lasttime <= 0f)
			{
				this.showmarker = false;
				this.lasttime = 0f;
				if (this.lastClickItem != null)
				{
					UnityEngine.Object.Destroy(this.lastClickItem);
					this.lastClickItem = null;
				}
			}
		}
		// While clickTime is positive, the tip is hidden and the countdown text is shown with one
		// decimal, so 2.36 reads as 2.4. Once it reaches zero, the tip and text swap back.
		if (this.m_data.clickTime > 0f)
		{
			if (this.tip.activeSelf)
			{
				this.tip.SetActive(false);
			}
			if (!this.textTip.gameObject.activeSelf)
			{
				this.textTip.gameObject.SetActive(true);
			}
			this.textTip.text = string.Format("{0}s后可再次标记", this.m_data.clickTime.ToString("f1"));
			return;
		}
		if (!this.tip.activeSelf)
		{
			this.tip.SetActive(true);
		}
		if (this.textTip.gameObject.activeSelf)
		{
			this.textTip.gameObject.SetActive(false);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		this.isOnMap = true;
		Cursor.SetCursor(this.Cursor_Clump, this.hotSpot, this.cursorMode);
		this.mode = MarkMapMode.Flag;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		this.isOnMap = false;
		Cursor.SetCursor(null, this.hotSpot, this.cursorMode);
		this.curText = "";
		this.curPosition = "";
		this.cur_position_x = 0;
		this.cur_position_y = 0;
	}

	/// <summary>
	/// guiStyleFore is rebuilt if missing. Over the map, the pointer position in GUI space, with y
	/// growing downward, is stored as integers and shown as map coordinates in a label 130 pixels
	/// left of and 40 below the pointer.
	/// </summary>
	public void OnGUI()
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (this.guiStyleFore == null)
		{
			this.guiStyleFore = new GUIStyle();
			this.guiStyleFore.normal.textColor = Color.green;
			this.guiStyleFore.alignment = TextAnchor.UpperCenter;
			this.guiStyleFore.wordWrap = true;
		}
		float x = Event.current.mousePosition.x;
		float y = Event.current.mousePosition.y;
		if (this.isOnMap)
		{
			this.cur_position_x = (int)x;
			this.cur_position_y = (int)y;
			this.curPosition = string.Format("({0:F2},{1:F2})", this.ChangeXToMap(x), this.ChangeYToMap(y));
			GUI.Label(new Rect(x - 130f, y + 40f, 300f, 60f), this.curPosition, this.guiStyleFore);
			return;
		}
		// After leaving the map, the position is cleared once and the label is drawn empty.
		if (this.curPosition != "")
		{
			this.curPosition = "";
			this.cur_position_x = 0;
			this.cur_position_y = 0;
			GUI.Label(new Rect(x - 130f, y + 40f, 300f, 60f), this.curPosition, this.guiStyleFore);
		}
	}

	/// <summary>
	/// GUI y 282.5 maps to 15, and y falls as the pointer moves down: y 382.5 gives 15 - 100 ×
	/// 0.0265 = 12.35.
	/// </summary>
	private float ChangeYToMap(float y)
	{
		return 15f - (y - 282.5f) * 0.0265f;
	}

	/// <summary>
	/// GUI x 479 maps to 0: x 579 gives 100 × 0.029 = 2.9, and points left of 479 give negative
	/// values.
	/// </summary>
	private float ChangeXToMap(float x)
	{
		return (x - 479f) * 0.029f;
	}

	private CursorMode cursorMode;

	private Vector2 hotSpot = Vector2.zero;

	private GUIStyle guiStyleFore;

	/// <summary>
	/// Cursor shown over the map and restored after each sent mark.
	/// </summary>
	public Texture2D Cursor_Clump;

	public Texture2D Cursor_A;

	public Texture2D Cursor_B;

	public Texture2D Cursor_C;

	public Texture2D Cursor_Other;

	public GameObject MapMarkItem;

	public UnityEngine.Events.UnityEvent rightClick;

	public GameObject markitem;

	public GameObject tip;

	public Text textTip;

	private MarkMapMode mode;

	private bool isOnMap;

	private string curText;

	private string curPosition;

	/// <summary>
	/// The single placed marker, destroyed on the next click or when the countdown ends.
	/// </summary>
	private GameObject lastClickItem;

	public Texture2D[] cursorArray;

	private INotifier notifier;

	private ClientDataManager m_data;

	/// <summary>
	/// Last pointer position from OnGUI, reset to 0 when the pointer leaves the map.
	/// </summary>
	private int cur_position_x;

	private int cur_position_y;

	private float lasttime;

	private bool showmarker;
}
