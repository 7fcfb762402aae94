/*
 * Shows one stat as a label and a formatted value, using the short localized formatters with EN_US
 * culture. int and long values equal to their type's MaxValue or MinValue show as "-"; values of
 * any other type leave the value text unchanged.
 */
using Jalbelio.Base;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.MyStats
{
    public class MyStatsCell : LanmeLia
    {
        public Text labelText;
        public Text valueText;

        private MyStatsDataObject myStatsData;

        public virtual void InitCell(MyStatsDataObject myStatsData)
        {
            this.myStatsData = myStatsData;

            // A null data object is still stored, but the cell's texts are left as they are.
            if (myStatsData == null)
                return;

            SetMyStatsCell();
        }

        private void SetMyStatsCell()
        {
            labelText.text = myStatsData.label;

            if (myStatsData.value is int)
            {
                if ((int)myStatsData.value == int.MaxValue || (int)myStatsData.value == int.MinValue)
                {
                    valueText.text = "-";
                }
                else
                {
                    valueText.text = FormattingUtils.DoubleToShortStringSmallLocalized((int)myStatsData.value, FormattingUtils.EN_US);
                }
            }
            else if (myStatsData.value is long)
            {
                if ((long)myStatsData.value == long.MaxValue || (long)myStatsData.value == long.MinValue)
                {
                    valueText.text = "-";
                }
                else
                {
                    valueText.text = FormattingUtils.LongToShortStringSmallLocalized((long)myStatsData.value, FormattingUtils.EN_US);
                }
            }
        }
    }

}
