/*
 * Draws the local robot's status bar from ClientDataManager: avatar, level and experience, health
 * bar, power and buffer energy, warning marks, bullet count and ID. Update calls DoUpdate about
 * every 0.1 seconds. When the client is not logged in, UpdateOffline blanks or hides most
 * elements; otherwise UpdateOnline runs five refresh steps that all read the shared rdata. Health
 * display is split across two steps: UpdateBlood sets the bar width, and UpdateOthers sets the
 * team sprite and starts or stops the low-health effect.
 */
using Procedure;
using UnityEngine;
using UnityEngine.UI;

public class StatusbarItem : MonoBehaviour
{
	public Image avatar;

	public Image level;

	public Image exp;

	public Image expbg;

	public Text id;

	public Image idborder;

	public Text bullets;

	public Image bulletIcon;

	public Text bloodValue1;

	public Text bloodValue3;

	public Image blood;

	public Image addbuff;

	public Image bloodbg;

	public Image engry;

	public Image tip;

	public Image[] warnings;

	public Text engryValue;

	public Text leftTime;

	public Text cacheValue;

	/// <summary>
	/// Effect used while health is below 20% of max; UpdateOthers starts or stops it only when its
	/// running state has to change.
	/// </summary>
	public TransAlpha lowBloodEffect;
	
	public RobotBuffGrid buffgrid;

	private ClientDataManager data;

	/// <summary>
	/// Tints for the buffer-energy bar and value: green above the recoverable threshold, red when
	/// the bar is 60 wide or less.
	/// </summary>
	public Color red;

	public Color green;

	private float updateTimeSpan;

	private void Start()
	{
		data = ClientDataManager.Instance;
		buffgrid.InitId(data.rdata.robotID);
	}

	private void Update()
	{
		updateTimeSpan += Time.deltaTime;
		if (updateTimeSpan >= 0.1f)
		{
			DoUpdate();
		}

	}

	private void DoUpdate()
	{
		updateTimeSpan = 0.0f;
		// Re-run on each tick as well as in Start, so the buff grid follows any change of robotID.
		buffgrid.InitId(data.rdata.robotID);
		if (data.LoginStatus != (int)ConnectStatus.Logined)
		{
			UpdateOffline();
			return;
		}
		UpdateOnline();

	}

	private void UpdateOffline()
	{

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
		{
			avatar.sprite = SpriteManager.Get("red_statusbar_avatar_empty");
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
		{
			avatar.sprite = SpriteManager.Get("blue_statusbar_avatar_empty");
		}

		blood.rectTransform.sizeDelta = Vector2.zero;

		engry.rectTransform.sizeDelta = Vector2.zero;

		expbg.gameObject.SetActive(false);

		level.gameObject.SetActive(false);

		addbuff.gameObject.SetActive(false);
		exp.fillAmount = 0.0f;

		bullets.text = "0";
		engryValue.text = "0 kW";
		cacheValue.text = "0 J";
		engry.color = Color.white;
		cacheValue.color = Color.white;

		id.gameObject.SetActive(false);
		tip.gameObject.SetActive(false);
		warnings[0].gameObject.SetActive(false);
		warnings[1].gameObject.SetActive(false);
		warnings[2].gameObject.SetActive(false);
		warnings[3].gameObject.SetActive(false);

		bullets.gameObject.SetActive(false);
		idborder.gameObject.SetActive(false);
		bulletIcon.gameObject.SetActive(false);
	}

	private void UpdateOnline()
	{
		UpdateAvatar();
		UpdateLevelExp();
		UpdateBlood();
		UpdateEngry();
		UpdateOthers();
	}

	private void UpdateAvatar()
	{
		// Sprite names follow "{team}_statusbar_avatar_{type}", so a red Villain gives
		// "red_statusbar_avatar_infantry". An unknown type falls back to infantry, and a team
		// other than red or blue leaves the prefix empty.
		string prefix = "";
		string type = "";
		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
		{
			prefix = "red";
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
		{
			prefix = "blue";
		}

		if (data.rdata.robotType == (int)RobotType.Hero)
		{
			type = "hero";
		}

		if (data.rdata.robotType == (int)RobotType.Villain)
		{
			type = "infantry";
		}

		if (data.rdata.robotType == (int)RobotType.Engineer)
		{
			type = "enginner";
		}

		if (type == "")
		{
			type = "infantry";
		}

		string avatarname = string.Format("{0}_statusbar_avatar_{1}", prefix, type);
		this.avatar.sprite = SpriteManager.Get(avatarname);
	}

	private void UpdateLevelExp()
	{
		// Only Hero and Villain show level and experience; every other type has all three widgets
		// hidden after this block.
		if (data.rdata.robotType == (int)RobotType.Hero || data.rdata.robotType == (int)RobotType.Villain)
		{
			if (!exp.IsActive())
			{
				exp.gameObject.SetActive(true);
			}

			if (!expbg.IsActive())
			{
				expbg.gameObject.SetActive(true);
			}

			if (!level.IsActive())
			{
				level.gameObject.SetActive(true);
			}
			string prefix = "";
			string num = "";
			if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
			{
				prefix = "red";
			}

			if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
			{
				prefix = "blue";
			}

			if (data.rdata.level == 1)
			{
				num = "1";
			}
			else if (data.rdata.level == 2)
			{
				num = "2";
			}
			else if (data.rdata.level == 3)
			{
				num = "3";
			}
			else
			{
				num = "1";
			}

			string levelname = string.Format("{0}_statusbar_level_{1}", prefix, num);
			string expbgname = string.Format("{0}_statusbar_expbar_bg", prefix);
			level.sprite = SpriteManager.Get(levelname);
			expbg.sprite = SpriteManager.Get(expbgname);

			// Level 3 shows a full bar rather than a ratio, and levels outside 1–3 show the level
			// 1 badge above.
			if (data.rdata.level != 3)
			{
				exp.fillAmount = data.rdata.exp / data.rdata.levelUpExp;
			}
			else
			{
				exp.fillAmount = 1;
			}

			return;
		}

		if (exp.IsActive())
		{
			exp.gameObject.SetActive(false);
		}

		if (expbg.IsActive())
		{
			expbg.gameObject.SetActive(false);
		}

		if (level.IsActive())
		{
			level.gameObject.SetActive(false);
		}
	}

	private void UpdateBlood()
	{
		bloodValue1.text = data.rdata.curHP.ToString();
		bloodValue3.text = data.rdata.fixHP.ToString();
		if (data.rdata.robotStatus.survivalState)
		{
			// Width scales to the 380-unit full bar; for example, curHP 150 of fixHP 200 gives
			// 285. At or above max the width is held at 380. addbuff is sized the same way, so the
			// buff overlay matches the health fill.
			if (data.rdata.curHP >= data.rdata.fixHP)
			{
				blood.rectTransform.sizeDelta = new Vector2(380.0f, 64.0f);
				addbuff.rectTransform.sizeDelta = new Vector2(380.0f, 64.0f);
			}
			else
			{
				float width = ((float)data.rdata.curHP / (float)data.rdata.fixHP) * 380.0f;
				blood.rectTransform.sizeDelta = new Vector2(width, 64.0f);
				addbuff.rectTransform.sizeDelta = new Vector2(width, 64.0f);
			}
		}
		else
		{
			// A robot that is not alive shows an empty bar. addbuff keeps its last size, and its
			// visibility is set in UpdateOthers.
			blood.rectTransform.sizeDelta = Vector2.zero;
		}
	}

	private void UpdateEngry()
	{
		// While buff 10015 is present, the power value is drawn larger with an outline. Its
		// remaining time comes from the first matching slot in robotsData, and shows 0s if no slot
		// matches.
		if (Utility.CheckBuffExist(data.rdata.robotID, 10015))
		{
			engryValue.GetComponent<Outline>().enabled = true;
			engryValue.GetComponent<RectTransform>().localScale = new Vector2(0.4f, 0.4f);

			if (!leftTime.gameObject.activeSelf)
				leftTime.gameObject.SetActive(true);

			int robotId = data.rdata.robotID;

			float timeLength = 0;
			for (int i = 0; i < data.robotsData[robotId].buffSlots.Count; i++)
			{
				if (data.robotsData[robotId].buffSlots[i].buff_tid == 10015)
				{
					timeLength = data.robotsData[robotId].buffSlots[i].buff_left_time;
					break;
				}
			}

			leftTime.text = timeLength.ToString() + "s";
		}
		else
		{
			engryValue.GetComponent<Outline>().enabled = false;
			engryValue.GetComponent<RectTransform>().localScale = new Vector2(0.3f, 0.3f);

			if (leftTime.gameObject.activeSelf)
				leftTime.gameObject.SetActive(false);
		}
		engryValue.text = string.Format("{0:F1} W", data.rdata.curPower);
		cacheValue.text = string.Format("{0:F1} J", data.rdata.cachePower);
		// Power above fixPower turns the value red; the engineer branch below resets it to white.
		if (data.rdata.curPower > data.rdata.fixPower)
		{
			engryValue.color = Color.red;
		}
		else
		{
			engryValue.color = Color.white;
		}

		if (data.rdata.robotType == (int)RobotType.Engineer)
		{
			engry.color = Color.white;
			cacheValue.color = Color.white;
			engryValue.color = Color.white;
			engry.rectTransform.sizeDelta = new Vector2(300.0f, 30.0f);
			// SetNativeSize then replaces the 300×30 size with the sprite's own size, so an
			// engineer's bar does not follow cachePower.
			engry.SetNativeSize();
			return;
		}

		// With no positive unrecoverable threshold, the bar is only tinted white and keeps its
		// last width.
		if (data.rdata.fixCachePowerUnrecoverableThreshold <= 0)
		{
			engry.color = Color.white;
			cacheValue.color = Color.white;
			return;
		}

		// Above the recoverable threshold R, the bar shows how far cachePower lies between R and
		// the unrecoverable threshold U. For example, R 60, U 120 and cachePower 90 give a factor
		// of 0.5 and a width of 150, drawn green.
		if (data.rdata.cachePower > data.rdata.fixCachePowerRecoverableThreshold)
		{
			float factor = (data.rdata.cachePower - data.rdata.fixCachePowerRecoverableThreshold) / (data.rdata.fixCachePowerUnrecoverableThreshold - data.rdata.fixCachePowerRecoverableThreshold);
			engry.rectTransform.sizeDelta = new Vector2(factor * 300.0f, 30.0f);
			engry.color = green;
			cacheValue.color = green;
		}
		else if (data.rdata.cachePower <= data.rdata.fixCachePowerRecoverableThreshold)
		{
			// At or below R, the bar shows cachePower as a share of R. Width 60 is 20% of the 300
			// full bar, so with R 60, a cachePower of 12 or less turns the bar and value red.
			float factor = data.rdata.cachePower / data.rdata.fixCachePowerRecoverableThreshold;
			engry.rectTransform.sizeDelta = new Vector2(factor * 300.0f, 30.0f);
			if (engry.rectTransform.sizeDelta.x > 60)
			{
				engry.color = Color.white;
				cacheValue.color = Color.white;
			}
			else
			{
				engry.color = red;
				cacheValue.color = red;
			}
		}
	}

	private void UpdateOthers()
	{
		id.gameObject.SetActive(true);
		idborder.gameObject.SetActive(true);
		bullets.gameObject.SetActive(true);
		bulletIcon.gameObject.SetActive(true);
		tip.gameObject.SetActive(true);
		if (!data.rdata.robotStatus.connState)
		{
			tip.sprite = SpriteManager.Get("teammate_disconnect");
		}
		else
		{
			tip.gameObject.SetActive(false);
		}

		// warningCredit sets how many of the four marks show; for example, 2 shows warnings[0] and
		// [1] and hides [2] and [3]. Values outside 0–4 leave the marks as they are.
		if (data.rdata.warningCredit >= 0 && data.rdata.warningCredit <= 4)
		{
			for (int i = 0; i < data.rdata.warningCredit; i++)
			{
				if (!warnings[i].gameObject.activeSelf)
				{
					warnings[i].gameObject.SetActive(true);
				}
			}

			for (int i = data.rdata.warningCredit; i < 4; i++)
			{
				if (warnings[i].gameObject.activeSelf)
				{
					warnings[i].gameObject.SetActive(false);
				}
			}
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_RED)
		{
			// Red reads bullets from supply station 1 and blue from station 3; 50 or fewer usable
			// bullets turns the count red.
			bullets.text = "" + data.supplyStatus[1].usableBullets;

			if (data.supplyStatus[1].usableBullets <= 50)
				bullets.color = Color.red;
			else
				bullets.color = Color.white;			
			id.text = "" + data.rdata.robotID;
			idborder.sprite = SpriteManager.Get("red_statusbar_id_border");
			bloodbg.sprite = SpriteManager.Get("red_statusbar_blood_background");
			addbuff.sprite = SpriteManager.Get("red_statusbar_blood_slid_addbuff");

			// Below 20% of max health (for example, under 40 of fixHP 200), the low sprite is
			// shown and the effect starts. Recovering switches back to the normal sprite and calls
			// StopAndFull.
			if (data.rdata.curHP < data.rdata.fixHP * 0.2f)
			{
				blood.sprite = SpriteManager.Get("red_statusbar_blood_slid_low");
				if (!lowBloodEffect.running)
					lowBloodEffect.StartByOne();
			}
			else
			{
				blood.sprite = SpriteManager.Get("red_statusbar_blood_slid");
				if (lowBloodEffect.running)
					lowBloodEffect.StopAndFull();
			}
		}

		if (data.ClientTeamID == RobotCampType.ROBOT_CAMP_TYPE_BLUE)
		{
			bullets.text = "" + data.supplyStatus[3].usableBullets;

			if (data.supplyStatus[3].usableBullets <= 50)
				bullets.color = Color.red;
			else
				bullets.color = Color.white;
			// Blue IDs are shown relative to 101, so robotID 103 displays as 3; red IDs are shown
			// unchanged.
			id.text = "" + (data.rdata.robotID - 101 + 1);
			idborder.sprite = SpriteManager.Get("blue_statusbar_id_border");
			bloodbg.sprite = SpriteManager.Get("blue_statusbar_blood_background");
			addbuff.sprite = SpriteManager.Get("blue_statusbar_blood_slid_addbuff");

			if (data.rdata.curHP < data.rdata.fixHP * 0.2f)
			{
				blood.sprite = SpriteManager.Get("blue_statusbar_blood_slid_low");
				if (!lowBloodEffect.running)
					lowBloodEffect.StartByOne();
			}
			else
			{
				blood.sprite = SpriteManager.Get("blue_statusbar_blood_slid");
				if (lowBloodEffect.running)
					lowBloodEffect.StopAndFull();
			}
		}

		// addbuff is shown while the robot has a rune buff and toggled only when its state
		// differs.
		if (Utility.CheckRuneBuffExist(data.rdata.robotID))
		{
			if (!addbuff.gameObject.activeSelf)
			{
				addbuff.gameObject.SetActive(true);
			}
		}
		else
		{
			if (addbuff.gameObject.activeSelf)
			{
				addbuff.gameObject.SetActive(false);
			}
		}
	}
}
