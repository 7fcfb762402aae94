/*
 * Forwards a pointer click on a menu button to the tester script, passing the animation index and
 * the 2D/3D flag that the tester assigned when it created the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalbelio.CardAnimations
{
	public class AnimationTestSceneAnimationButton : MonoBehaviour, IPointerClickHandler
	{
        public AnimationTestSceneTesterScript testerScript;

        public int animationIndex;
        public bool is3D;

        public void OnPointerClick(PointerEventData e)
		{
            testerScript.StartAnimation(animationIndex, is3D);
		}
	}
}
