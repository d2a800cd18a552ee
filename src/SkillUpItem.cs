/*
 * Shows the robot's three upgrade tracks (blood, chassis power and shoot speed) as rows of three
 * dots, with each row lit up to that track's level. F1, F2 and F3 spend a point on a track. The
 * display refreshes about every 0.1 seconds from ClientDataManager's rdata, while the keys are
 * polled every frame. An upgrade is sent as a formatted GM command through UINetManager and is not
 * applied locally, so the dots change only once rdata changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillUpItem : MonoBehaviour
{
	public Image point_1_blood;
	public Image point_2_blood;

	public Image point_3_blood;

	public Image point_1_chasis;
	public Image point_2_chasis;
	public Image point_3_chasis;

	public Image point_1_speed;
	public Image point_2_speed;
	public Image point_3_speed;

	public GameObject skill_tip_blood;

	public GameObject skill_tip_chasis;

	public GameObject skilll_tip_speed;
	public Text leftPointLabel;

	private float updateTimeSpan;

	private ClientDataManager data;

	/// <summary>
	/// Track codes placed in the second argument of the -performance command; each OnUp method
	/// sends one of them.
	/// </summary>
	public const int performance_blood = 0;

	public const int performance_fixPower = 1;

	public const int performance_shootSpeed = 2;

	private void Start()
	{
		updateTimeSpan = 0.0f;
		data = ClientDataManager.Instance;
	}

	private void Update()
	{
		updateTimeSpan += Time.deltaTime;
		// Throttles the sprite refresh, and DoUpdate resets the timer. Key polling below still
		// runs every frame, so no key press is missed.
		if (updateTimeSpan > 0.1f)
		{
			DoUpdate();
		}

		if (Input.GetKeyDown(KeyCode.F1))
		{
			OnUpBlood();
		}

		if (Input.GetKeyDown(KeyCode.F2))
		{
			OnUpChssisPower();
		}

		if (Input.GetKeyDown(KeyCode.F3))
		{
			OnUpShootSpeed();
		}
	}

	private void DoUpdate()
	{
		updateTimeSpan = 0.0f;
		// Every dot is reset to dark first, so a lowered level leaves no stale lit dots. The
		// checks below then relight dots 1 up to the level; for example, hpLevel 2 lights the
		// first two blood dots.
		SetAllDark();

		leftPointLabel.text = LanguageManager.GetString("PointPanel_AssignablePoints") + " " + data.rdata.current_performance_point;

		if (data.rdata.hpLevel >= 1)
			point_1_blood.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.hpLevel >= 2)
			point_2_blood.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.hpLevel >= 3)
			point_3_blood.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.chassisPowerLevel >= 1)
			point_1_chasis.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.chassisPowerLevel >= 2)
			point_2_chasis.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.chassisPowerLevel >= 3)
			point_3_chasis.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.shootSpeedLevel >= 1)
			point_1_speed.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.shootSpeedLevel >= 2)
			point_2_speed.sprite = SpriteManager.Get("skillup_point_light");

		if (data.rdata.shootSpeedLevel >= 3)
			point_3_speed.sprite = SpriteManager.Get("skillup_point_light");

		// A track's tip stays visible until that track reaches level 3, the most its three dots
		// can show.
		if (data.rdata.hpLevel < 3)
			skill_tip_blood.SetActive(true);
		else
			skill_tip_blood.SetActive(false);

		if (data.rdata.chassisPowerLevel < 3)
			skill_tip_chasis.SetActive(true);
		else
			skill_tip_chasis.SetActive(false);

		if (data.rdata.shootSpeedLevel < 3)
			skilll_tip_speed.SetActive(true);
		else
			skilll_tip_speed.SetActive(false);
	}

	private void SetAllDark()
	{
		point_1_blood.sprite = SpriteManager.Get("skillup_point_dark");
		point_2_blood.sprite = SpriteManager.Get("skillup_point_dark");
		point_3_blood.sprite = SpriteManager.Get("skillup_point_dark");

		point_1_chasis.sprite = SpriteManager.Get("skillup_point_dark");
		point_2_chasis.sprite = SpriteManager.Get("skillup_point_dark");
		point_3_chasis.sprite = SpriteManager.Get("skillup_point_dark");

		point_1_speed.sprite = SpriteManager.Get("skillup_point_dark");
		point_2_speed.sprite = SpriteManager.Get("skillup_point_dark");
		point_3_speed.sprite = SpriteManager.Get("skillup_point_dark");
	}

	private void OnUpBlood()
	{
		// With no assignable points, the key press is ignored and nothing is sent.
		if (data.rdata.current_performance_point == 0)
			return;

		SendGMOrder("-performance {0} {1}", data.rdata.robotID, performance_blood);
	}

	private void OnUpChssisPower()
	{
		if (data.rdata.current_performance_point == 0)
			return;

		SendGMOrder("-performance {0} {1}", data.rdata.robotID, performance_fixPower);
	}

	private void OnUpShootSpeed()
	{
		if (data.rdata.current_performance_point == 0)
			return;

		SendGMOrder("-performance {0} {1}", data.rdata.robotID, performance_shootSpeed);
	}

	private void SendGMOrder(string order, params object[] args)
	{
		// Robot 3 and track 1, for example, are formatted as "-performance 3 1". The UTF-8 bytes
		// of that text are stored, len is set to the string's character count cast to byte, and
		// ProtoManager serializes the struct before it is sent as a GMCommand message.
		order = string.Format(order, args);
		byte[] bytes = ProtoManager.StructToBytes(new GameMangerCommand
		{
			cmd = Encoding.UTF8.GetBytes(order),
			len = (byte)order.Length
		});
		UINetManager.Instance.SendProto(ProtoDef.GMCommand, bytes);
	}
}
