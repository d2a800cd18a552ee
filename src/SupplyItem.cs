/*
 * Drives the two-gate supply panel for the local team. Each frame, SupplyItem reads the team's two
 * supply station records from ClientDataManager and assigns them to two SupplyDataItem objects,
 * whose Supply setter reruns SwitchUIEffect to pick a SupplyUIEffect code. Those codes and the
 * left station's usable bullet count are public state on the component that InitParent hands to
 * the SupplyUIItem and SupplyMiddle widgets. Being logged out forces both codes to
 * ClientOfflineEffect, which SwitchUIEffect leaves alone until Update clears it after
 * reconnection.
 */
using System.Text;
using DG.Tweening;
using Procedure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SupplyStateDef
{
	public const int Idle = 0;

	public const int Freed = 1;

	public const int Reload = 2;

	public const int Uninit = 3;
}

/// <summary>
/// Paired 0/1 byte flags, with several names sharing each value.
/// </summary>
public class SupplyActionDef
{
	public const byte Offline = 0;

	public const byte Online = 1;

	public const byte Unaccepted = 0;

	public const byte Accepted = 1;

	public const byte ReloadTurnOff = 0;

	public const byte ReloadTurnOn = 1;

	public const byte No = 0;

	public const byte Yes = 1;
}

public class SupplyUIEffect
{
	public const byte None = 0;

	public const byte ClientOfflineEffect = 1;        //服务器掉线状态

	public const byte BulletEmptyEffect = 2;          //没有准备区弹丸 

	public const byte OccupyEffect = 3;               // 队友占用 

	public const byte FreedEffect = 4;                // 发送消息释放中

	public const byte OutCompelEffect = 5;            //大弹丸合并

	public const byte InCompelEffect = 6;             //没达到大弹丸合并的量

	public const byte NormalEffect = 7;               //可用 

	public const byte ErrorWithNotIdie = 8;           //补弹机构非Idle

	public const byte CoinNotEnough = 9;              //补给余额不足

	public const byte ReachTheUpperLimit = 10;        //达上限 （不含取大弹丸数量） 
}

public class SupplyDataItem
{
	public byte effect;

	private SupplySync supply;

	public bool isSelf;

	public bool robotOn;


	public SupplyDataItem()
	{
		supply = new SupplySync();
	}

	public SupplyDataItem(SupplySync _data)
	{
		supply = _data;
	}

	public SupplySync Supply
	{
		get { return supply; }
		set
		{
			supply = value;
			SwitchUIEffect();
		}
	}

	void SwitchUIEffect()
	{
		// ClientOfflineEffect is sticky here; only SupplyItem resets it to None.
		if (effect == SupplyUIEffect.ClientOfflineEffect)
			return;
		CheckRobotInSupply();

		// Rules are checked in priority order and the first match wins: a freed station first,
		// then an empty ready box or no usable bullets for stations 1–4, then the idle check.
		if (supply.state == SupplyStateDef.Freed)
		{
			if (isSelf)
			{
				this.effect = SupplyUIEffect.FreedEffect;
			}
			else
			{
				this.effect = SupplyUIEffect.OccupyEffect;
			}

			return;
		}
		if (supply.supplyId == 1 || supply.supplyId == 2)
		{

			if (supply.readyBox < 1)
			{
				effect = SupplyUIEffect.BulletEmptyEffect;
				return;
			}
			if (ClientDataManager.Instance.supplyStatus[supply.supplyId].usableBullets <= 0)
			{
				effect = SupplyUIEffect.ReachTheUpperLimit;
				return;
			}
		}
		else if (supply.supplyId == 3 || supply.supplyId == 4)
		{

			if (supply.readyBox < 1)
			{
				effect = SupplyUIEffect.BulletEmptyEffect;
				return;
			}
			if (ClientDataManager.Instance.supplyStatus[supply.supplyId].usableBullets <= 0)
			{
				effect = SupplyUIEffect.ReachTheUpperLimit;
				return;
			}
		}
		
		if (supply.state == SupplyStateDef.Idle)
		{
			if (robotOn)
			{
				if (isSelf)
				{
					effect = SupplyUIEffect.NormalEffect;
				}
				else
				{
					effect = SupplyUIEffect.OccupyEffect;
				}
				return;
			}
			// An idle station with no robot shows OutCompelEffect, but an InCompelEffect that is
			// already set is kept.
			if (effect != SupplyUIEffect.InCompelEffect)
				effect = SupplyUIEffect.OutCompelEffect;
		}
		else
		{
			effect = SupplyUIEffect.ErrorWithNotIdie;
		}
	}

	void CheckRobotInSupply()
	{
		isSelf = false;
		robotOn = false;

		if (supply == null)
			return;

		if (supply.rfid_robotIdArr == null)
			return;

		// Zero entries are empty slots. The own robot's ID ends the scan with both flags true,
		// while any other ID sets only robotOn; for example, [0, 5, 3] with own ID 3 ends as self.
		for (int i = 0; i < supply.rfid_robotIdArr.Length; i++)
		{
			if (supply.rfid_robotIdArr[i] != 0)
			{
				if (supply.rfid_robotIdArr[i] == ClientDataManager.Instance.rdata.robotID)
				{
					isSelf = true;
					robotOn = true;
					return;
				}
				else
				{
					isSelf = false;
					robotOn = true;
				}
			}
		}
	}
}

public class SupplyItem : MonoBehaviour
{
	public Color redColor;

	public Color greenColor;

	public Color yellowColor;


	public Text leftLabel;

	public Text rightLabel;

	public Text label;

	public SupplyMiddle middleWidget;

	public SupplyUIItem leftUI;

	public SupplyUIItem rightUI;

	[HideInInspector] public SupplyDataItem leftData;

	[HideInInspector] public SupplyDataItem rightData;

	private INotifier notifier;


	[HideInInspector] public int leftIndex;

	[HideInInspector] public int rightIndex;

	[HideInInspector] public int allBullets;

	private float updateTimeSpan;

	private ClientDataManager data;

	private void Start()
	{
		data = ClientDataManager.Instance;
		leftData = new SupplyDataItem();
		rightData = new SupplyDataItem();

		notifier = new Notifier(ThreadPool.MainLoop);

		label.text = LanguageManager.GetString("ReloadingPanel_Total");
		leftLabel.text = LanguageManager.GetString("ReloadingPanel_LeftGate");
		rightLabel.text = LanguageManager.GetString("ReloadingPanel_RightGate");
		

		middleWidget.InitParent(this);
		leftUI.InitParent(this);
		rightUI.InitParent(this);

	}

	private void Update()
	{
		#region 鼠标锁定
		// Runs every frame, unlike the other panels, and keeps the cursor unlocked and visible
		// while the panel is active.
		if (Cursor.lockState != CursorLockMode.None)
		{
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
		}
		#endregion
		if (data.LoginStatus != (int)ConnectStatus.Logined)
		{
			leftData.effect = SupplyUIEffect.ClientOfflineEffect;
			rightData.effect = SupplyUIEffect.ClientOfflineEffect;
			return;
		}

		// Clearing a leftover offline code lets UpdateData on this frame recompute both sides.
		if (leftData.effect == SupplyUIEffect.ClientOfflineEffect)
		{
			leftData.effect = SupplyUIEffect.None;
		}

		if (rightData.effect == SupplyUIEffect.ClientOfflineEffect)
		{
			rightData.effect = SupplyUIEffect.None;
		}

		// Red uses stations 1 and 2 and blue uses 3 and 4; any other team keeps the previous
		// indices.
		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
		{
			leftIndex = 1;
			rightIndex = 2;
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
		{
			leftIndex = 3;
			rightIndex = 4;
		}
		UpdateData();
	}

	void OnDisable()
	{
		// Start may not have run yet, so the data items can be null. Resetting non-offline codes
		// to None makes the next opening recompute them, which also drops a kept InCompelEffect.
		if (leftData != null && rightData != null)
		{
			if (leftData.effect != SupplyUIEffect.ClientOfflineEffect)
				leftData.effect = SupplyUIEffect.None;
			if (rightData.effect != SupplyUIEffect.ClientOfflineEffect)
				rightData.effect = SupplyUIEffect.None;
		}
	}

	private void UpdateData()
	{
		// Assigning Supply reruns SwitchUIEffect for each side.
		leftData.Supply = data.supplyStatus[leftIndex];
		rightData.Supply = data.supplyStatus[rightIndex];

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
		{
			// Both teams take allBullets from the left station.
			allBullets = data.supplyStatus[leftIndex].usableBullets;
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
		{
			allBullets = data.supplyStatus[leftIndex].usableBullets;
		}
	}

	private void ClientOffline(string msg)
	{
		middleWidget.SetMiddleMessage(msg);
	}

	private void OnEnable()
	{
		// OnEnable runs before Start on first activation, so data is fetched here as well.
		if (data == null)
			data = ClientDataManager.Instance;
		Debuger.Log(DebugLogEnum.GAMESERVICE,
			new string[] { string.Format("TeamID:{0} RobotID:{1}",
				data.ClientTeamID, data.rdata.robotID) });
	}
}
