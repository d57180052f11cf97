/*
 * Every frame, copies the paid and free diamond counts from save data into two number displays, so
 * they always show current values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class BuyingInfomationUI : UiBehaviour
    {
        [SerializeField] private NumberText number_tall_ = null;
        [SerializeField] private NumberText number_free_ = null;

        // Update is called once per frame
        void Update()
        {
            number_tall_.Value = SaveDataManager.instance_.GetDiamondPay();
            number_free_.Value = SaveDataManager.instance_.GetDiamondFree();
        }
    }
}
