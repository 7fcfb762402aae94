/*
 * Writes the floor number into the Text component on the same GameObject, looking it up on each
 * call.
 */
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerFloorNumberText : LanmeLia
    {
        public void Apply(int floorNumber)
        {
            GetComponent<Text>().text = floorNumber.ToString();
        }
    }
}
