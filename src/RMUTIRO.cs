/*
 * Each frame rewrites a label with the first exchange entry's gold count out of a fixed 5, for
 * example "3/5".
 */
using UnityEngine;
using UnityEngine.UI;

public class RMUTIRO : MonoBehaviour
{
    public Text iro_num;
    private ClientDataManager m_data;
 
    void Start()
    {
        m_data = ClientDataManager.Instance;
    }
    // Update is called once per frame
    void Update()
    {
        iro_num.text = $"{m_data.exchange_pro_data[0].goldCount}/5";
    }
}
