/*
 * Self-closing result panel: each frame it destroys its own GameObject once the shared match
 * progress is anything other than End, or when Escape is pressed. Start must cache the data
 * singleton before Update runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class RMUTCResult : MonoBehaviour
{
    public Text Label_RMUTC_score;
    public Text Label_RMUTC_ore_num;
    public Text Label_RMUTC_remaintime;

    ClientDataManager m_data;

    void Start()
    {
        m_data = ClientDataManager.Instance;
    }

    void Update()
    {

        if (m_data.GameProgressStatus != (int)GameStatus.End && this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
        if (Input.GetKeyDown(KeyCode.Escape) && this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
    }
}
