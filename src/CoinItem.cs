/*
 * Shows each team's coin total from ClientDataManager by rewriting the red and blue Text fields
 * every frame; the gold and silver Text fields are not written here.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinItem : MonoBehaviour
{

    public Text RedCoin;
    public Text BlueCoin;
    public Text RedGoldCoin;
    public Text RedSilverCoin;
    public Text BlueGoldCoin;
    public Text BlueSilverCoin;
    private ClientDataManager m_data;
    void Start()
    {
        m_data = ClientDataManager.Instance;
    }
    void Update()
    {
        RedCoin.text = (m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_RED].coinNum).ToString();
        BlueCoin.text = (m_data.teamInfos[RobotCampType.ROBOT_CAMP_TYPE_BLUE].coinNum).ToString();
    }
}
