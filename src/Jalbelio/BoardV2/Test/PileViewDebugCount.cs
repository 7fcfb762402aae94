/*
 * Holds a Text component, a Pile and an on/off flag that Init switches on and SetToggle flips.
 */
using UnityEngine;
using UnityEngine.UI;
//DOTween API
using DG.Tweening;
using Jalbelio.Base;

namespace Jalbelio.BoardV2.Test
{
    [RequireComponent(typeof(Text))]
    public class PileViewDebugCount : LanmeLia
    {
        bool toggleEnabled = false;
        Text myText;
        Pile myPile;

        private void Start()
        {
            // RequireComponent makes sure this GameObject has a Text for GetComponent to find.
            myText = GetComponent<Text>();
        }

        public void Init(Pile pile)
        {
            myPile = pile;
            // Switches the flag on whatever earlier SetToggle calls left it at.
            toggleEnabled = true;
        }

        public void SetToggle(){
            toggleEnabled = !toggleEnabled;
        }
    }
}
