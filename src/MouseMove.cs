/*
 * Handles pointer and keyboard input on one robot icon of the middle map, and acts only when the
 * local robot type is Unmanned. Left-clicking an own-team icon toggles that robot in MapMarkData's
 * own-side list, which chooses who receives the next mark. Right-clicking an enemy icon shows a
 * marker from the current mode, broadcasts a RightClieckMapEvent so other icons clear, and sends a
 * type-2 MapClickInfo packet. Incoming MapClickInfo packets that reach this client show the marker
 * on the matching enemy icon and a tip. Update picks the mode from letter keys and runs the
 * 10-second marker countdown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MouseMove : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
	/// <summary>
	/// Caches ClientDataManager, sets the cursor hotspot to (24,24), wires the UnityEvents to the
	/// click handlers, and subscribes to event 325 and MapClickInfo packets on a main-loop
	/// notifier; OnDestroy removes both subscriptions.
	/// </summary>
	private void Start()
	{
		this.data = ClientDataManager.Instance;
		this.cursorMode = UnityEngine.CursorMode.Auto;
		this.hotSpot = Vector2.zero;
		this.cursorMode = CursorMode.Auto;
		this.hotSpot = new Vector2(24f, 24f);
		this.lasttime = 0f;
		this.showmarker = false;
		this.guiStyleFore = new GUIStyle();
		this.guiStyleFore.normal.textColor = Color.green;
		this.guiStyleFore.alignment = TextAnchor.UpperCenter;
		this.guiStyleFore.wordWrap = true;
		this.curText = "";
		this.mode = MarkMapMode.Flag;
		this.rightClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonRightClick));
		this.leftClick.AddListener(new UnityEngine.Events.UnityAction(this.ButtonLeftClick));
		this.isSelected = false;
		this.notifier = new Notifier(ThreadPool.MainLoop);
		this.notifier.AddEvent(325, new Action<RightClieckMapEvent>(this.OnRightClieckMap));
		this.notifier.AddEvent(ProtoDef.MapClickInfo, new Action<RecvProtoEvent>(this.OnMapClickInfo));
	}

	/// <summary>
	/// Every icon instance receives each packet. With isSendAll 1 all of them apply it; otherwise
	/// only when the local robot ID is among the listed recipients. SetMarkFromAirplane and
	/// DisplayTip then filter further by m_id.
	/// </summary>
	private void OnMapClickInfo(RecvProtoEvent ev)
	{
		MapClickInfoNotify mapClickInfoNotify = (MapClickInfoNotify)ev.proto;
		if (mapClickInfoNotify.isSendAll == 1)
		{
			this.SetMarkFromAirplane(mapClickInfoNotify);
			this.DisplayTip(mapClickInfoNotify);
			return;
		}
		List<int> list = new List<int>();
		// Only indices 0 to 5 are read, and zero entries are empty slots and are skipped.
		for (int i = 0; i < 6; i++)
		{
			if (mapClickInfoNotify.robotid[i] != 0)
			{
				list.Add(mapClickInfoNotify.robotid[i]);
			}
		}
		if (list.Contains(this.data.rdata.robotID))
		{
			this.SetMarkFromAirplane(mapClickInfoNotify);
			this.DisplayTip(mapClickInfoNotify);
		}
	}

	/// <summary>
	/// Only the icon whose m_id equals the local robot ID shows the tip, so other icons stay
	/// silent. Type 1 packets, which MouseMoveMap sends for map points, get a general message, and
	/// other types name the marked enemy, in red for a team-0 local robot and blue otherwise.
	/// </summary>
	public void DisplayTip(MapClickInfoNotify info)
	{
		if (this.m_id != this.data.rdata.robotID)
		{
			return;
		}
		if (info.type == 1)
		{
			if (this.GetTeamID(this.m_id) == 0)
			{
				MessageCenter.ShowMiddleRed("请注意地图标记点");
				return;
			}
			MessageCenter.ShowMiddleBlue("请注意地图标记点");
			return;
		}
		else
		{
			// Blue robot IDs are printed minus 100, so a red player receiving enemy_id 103 sees
			// B3, and a blue player receiving 3 sees R3.
			if (this.GetTeamID(this.m_id) == 0)
			{
				MessageCenter.ShowMiddleRed(string.Format(" 敌方B{0}机器人已被标记", info.enemy_id - 100));
				return;
			}
			MessageCenter.ShowMiddleBlue(string.Format(" 敌方R{0}机器人已被标记", info.enemy_id));
			return;
		}
	}

	/// <summary>
	/// Applies a received robot mark only on the enemy icon it targets. The packet's teamid must
	/// differ from this icon's team, enemy_id must equal m_id, and type must be 2. It then shows
	/// the icon from mode and ascii, clears the hover highlight, and starts the 10-second countdown
	/// that Update runs.
	/// </summary>
	public void SetMarkFromAirplane(MapClickInfoNotify info)
	{
		if (info.teamid == (byte)this.GetTeamID(this.m_id))
		{
			return;
		}
		if (info.enemy_id != this.m_id)
		{
			return;
		}
		if (info.type != 2)
		{
			return;
		}
		this.SetIconFromAirplane((MarkMapMode)info.mode, info.ascii);
		this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
		this.lasttime = 10f;
		this.showmarker = true;
	}

	private void OnRightClieckMap(RightClieckMapEvent ev)
	{
		// Only one robot mark shows at a time, so every icon except the one just clicked clears
		// its highlight, pick, text and marker.
		if (ev.robotid != this.m_id)
		{
			this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
			this.curText = "";
			this.markerItemBG.sprite = SpriteManager.Get("Transparent");
			this.isSelected = false;
		}
	}

	/// <summary>
	/// Runs only for unmanned clients with the middle map open, and only on own-team icons. It
	/// toggles the selection and its team-colored highlight, and adds or removes m_id in the
	/// own-side list that both right-click handlers read as recipients.
	/// </summary>
	private void ButtonLeftClick()
	{
		if (this.data.rdata.robotType != (int)RobotType.Unmanned)
		{
			return;
		}
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (this.GetTeamID(this.m_id) == this.data.ClientTeamID)
		{
			if (this.isSelected)
			{
				this.isSelected = false;
				this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
				MapMarkData.Instance.RemoveOwnSide(this.m_id);
				return;
			}
			this.isSelected = true;
			if (this.GetTeamID(this.m_id) == 0)
			{
				this.mapSecletBG.sprite = SpriteManager.Get("RedOwn");
			}
			else
			{
				this.mapSecletBG.sprite = SpriteManager.Get("BlueOwn");
			}
			MapMarkData.Instance.AddOwnSide(this.m_id);
		}
	}

	/// <summary>
	/// Marks an enemy icon. allowClick gates the action and is cleared below with a 3-second
	/// clickTime, whose countdown MouseMoveMap displays. The event is sent first so that every
	/// other icon clears its own mark.
	/// </summary>
	private void ButtonRightClick()
	{
		if (this.data.rdata.robotType != (int)RobotType.Unmanned)
		{
			return;
		}
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (!this.data.allowClick)
		{
			return;
		}
		if (this.GetTeamID(this.m_id) != this.data.ClientTeamID)
		{
			this.SetIcon(this.mode);
			int teamID = this.GetTeamID(this.m_id);
			this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
			RightClieckMapEvent rightClieckMapEvent = new RightClieckMapEvent();
			rightClieckMapEvent.robotid = this.m_id;
			this.notifier.SendEvent(rightClieckMapEvent);
			MapClickInfoNotify mapClickInfoNotify = default(MapClickInfoNotify);
			mapClickInfoNotify.enemy_id = (byte)this.m_id;
			// teamid holds the sender's side, the opposite of this enemy icon's team, and
			// receiving icons compare it against their own team.
			mapClickInfoNotify.teamid = ((teamID == 0) ? 1 : 0);
			// With no recipients selected, the packet goes to the whole team with an all-zero
			// list. Otherwise the selected IDs fill robotid from index 0 in a 7-slot array.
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
			mapClickInfoNotify.type = 2;
			mapClickInfoNotify.mode = (byte)this.mode;
			// ascii carries one character: the first byte of curText for a custom letter, or the
			// fixed letter for A, B and I. In Flag mode it stays 0.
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
			// Robot marks carry no position, so the screen and map coordinates are zero.
			mapClickInfoNotify.screen_x = 0;
			mapClickInfoNotify.screen_y = 0;
			mapClickInfoNotify.map_x = 0f;
			mapClickInfoNotify.map_y = 0f;
			if (mapClickInfoNotify.isSendAll == 1)
			{
				if (this.data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
				{
					MessageCenter.ShowMiddleRed("成功向全队发送机器人标记信息");
				}
				else
				{
					MessageCenter.ShowMiddleBlue("成功向全队发送机器人标记信息");
				}
			}
			else if (this.data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
			{
				string recipients = "";
				for (int j = 0; j < MapMarkData.Instance.GetOwnSideCount(); j++)
				{
					recipients += string.Format("R{0}", MapMarkData.Instance.GetOwnSideID(j));
					recipients += " ";
				}
				MessageCenter.ShowMiddleRed(string.Format("成功向{0}发送机器人标记信息", recipients));
			}
			else
			{
				string recipients = "";
				for (int k = 0; k < MapMarkData.Instance.GetOwnSideCount(); k++)
				{
					recipients += string.Format("B{0}", MapMarkData.Instance.GetOwnSideID(k) - 100);
					recipients += " ";
				}
				MessageCenter.ShowMiddleBlue(string.Format("成功向{0}发送机器人标记信息", recipients));
			}
			byte[] data = ProtoManager.StructToBytes(mapClickInfoNotify);
			UINetManager.Instance.SendProto(ProtoDef.MapClickInfo, data);
			// Starts the 10-second marker countdown and the 3-second click cooldown, then clears
			// the recipient list so that a later mark goes to the whole team unless new robots are
			// selected.
			this.lasttime = 10f;
			this.showmarker = true;
			this.data.allowClick = false;
			this.data.clickTime = 3f;
			MapMarkData.Instance.ClearOwnSide();
		}
	}

	/// <summary>
	/// Own-team icons get the plain cursor. Enemy icons reset the mode to Flag and get the enemy
	/// cursor plus a team-colored hover highlight.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.data.rdata.robotType != (int)RobotType.Unmanned)
		{
			return;
		}
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (this.GetTeamID(this.m_id) == this.data.ClientTeamID)
		{
			Cursor.SetCursor(this.cursorTexture, this.hotSpot, this.cursorMode);
			return;
		}
		this.mode = MarkMapMode.Flag;
		Cursor.SetCursor(this.cursorEnemyTexture, this.hotSpot, this.cursorMode);
		if (this.GetTeamID(this.m_id) == 0)
		{
			this.mapSecletBG.sprite = SpriteManager.Get("RedEnemy");
			return;
		}
		this.mapSecletBG.sprite = SpriteManager.Get("BlueEnemy");
	}

	/// <summary>
	/// Restores the default cursor by passing null and resets the mode. The highlight is cleared
	/// only on enemy icons, so an own-team selection highlight survives the pointer leaving.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			return;
		}
		if (this.data.rdata.robotType != (int)RobotType.Unmanned)
		{
			return;
		}
		this.mode = MarkMapMode.Flag;
		Cursor.SetCursor(null, this.hotSpot, this.cursorMode);
		if (this.GetTeamID(this.m_id) != this.data.ClientTeamID)
		{
			this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
		}
	}

	public void SetRobotId(int _id)
	{
		this.m_id = _id;
	}

	/// <summary>
	/// Hiding the middle map drops the highlight and selection and empties the own-side list, so
	/// recipients never carry over to a later opening.
	/// </summary>
	private void Update()
	{
		if (!DataManager.Instance.isMiddleMapShow)
		{
			this.mapSecletBG.sprite = SpriteManager.Get("Transparent");
			this.isSelected = false;
			if (MapMarkData.Instance.GetOwnSideCount() != 0)
			{
				MapMarkData.Instance.ClearOwnSide();
			}
		}
		if (this.GetTeamID(this.m_id) != this.data.ClientTeamID && DataManager.Instance.isMiddleMapShow)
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
			// Counts down in seconds of frame time. At zero the marker, its text and the letter
			// mode are cleared.
			this.lasttime -= Time.deltaTime;
			if (this.lasttime <= 0f)
			{
				this.showmarker = false;
				this.lasttime = 0f;
				this.curText = "";
				this.mode = MarkMapMode.Flag;
				this.CustomText.text = "";
				this.markerItemBG.sprite = SpriteManager.Get("Transparent");
			}
		}
	}

	/// <summary>
	/// IDs 1 to 11 give team 0 and IDs 101 to 111 give team 1. Any other value, including an m_id
	/// of 0 before SetRobotId runs, falls back to 0.
	/// </summary>
	private int GetTeamID(int robotid)
	{
		if (robotid >= 1 && robotid <= 11)
		{
			return 0;
		}
		if (robotid >= 101 && robotid <= 111)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Routes right and left clicks to the UnityEvents wired in Start; other buttons do nothing.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this.rightClick.Invoke();
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			this.leftClick.Invoke();
		}
	}

	/// <summary>
	/// Picks the marker sprite for the mode. Only Other shows text, taken from curText.
	/// </summary>
	public void SetIcon(MarkMapMode mode)
	{
		if (MarkMapMode.Flag == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_select");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.A == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_attack");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.B == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_defense");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.I == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_warning");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.Other == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_map_cursor_custom");
			this.CustomText.text = this.curText;
		}
	}

	/// <summary>
	/// Uses the same sprite mapping as SetIcon, but for Other the text is the received byte decoded
	/// as a one-character ASCII string.
	/// </summary>
	public void SetIconFromAirplane(MarkMapMode mode, byte ascii)
	{
		if (MarkMapMode.Flag == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_select");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.A == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_attack");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.B == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_defense");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.I == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_signal_warning");
			this.CustomText.text = "";
			return;
		}
		if (MarkMapMode.Other == mode)
		{
			this.markerItemBG.sprite = SpriteManager.Get("ic_fpv_map_cursor_custom");
			this.CustomText.text = Encoding.ASCII.GetString(new byte[]
			{
				ascii
			});
		}
	}

	private void OnDestroy()
	{
		this.notifier.RemoveEvent(325, new Action<RightClieckMapEvent>(this.OnRightClieckMap));
		this.notifier.RemoveEvent(ProtoDef.MapClickInfo, new Action<RecvProtoEvent>(this.OnMapClickInfo));
	}

	private CursorMode cursorMode;

	private Vector2 hotSpot = Vector2.zero;

	public Image markerItemBG;

	private ClientDataManager data;

	/// <summary>
	/// Robot ID this icon stands for, set through SetRobotId.
	/// </summary>
	private int m_id;

	private string curText;

	/// <summary>
	/// Current mark kind; Flag is the value every reset returns to.
	/// </summary>
	private MarkMapMode mode;

	private INotifier notifier;

	public Texture2D Cursor_A;

	public Texture2D Cursor_B;

	public Texture2D Cursor_C;

	public Texture2D Cursor_Other;

	public Texture2D cursorTexture;

	public Texture2D cursorEnemyTexture;

	private GUIStyle guiStyleFore;

	public UnityEngine.Events.UnityEvent rightClick;

	public UnityEngine.Events.UnityEvent leftClick;

	/// <summary>
	/// Highlight layer for hover, selection and reset states.
	/// </summary>
	public Image mapSecletBG;

	public bool isSelected;

	public Text CustomText;

	public Texture2D[] cursorArray;

	/// <summary>
	/// Seconds left before the shown marker is cleared.
	/// </summary>
	private float lasttime;

	private bool showmarker;
}
