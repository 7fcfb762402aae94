/*
 * Hint button that lights its bulb and rays when the hint state is nonzero or the button is always
 * highlighted. While the button is active, it is interactable only for a nonzero state.
 */
using UnityEngine;

public class AlwaysEnabledHintButton : HintButton
{
    protected override void AtHintState(BoardChannel.HintStateEvent stateEvent)
	{
		if (this.gameObject == null)
        {
			return;
		}
        if (stateEvent.state != 0)
        {
            this.lighted = true;

        }
        else
        {
            this.lighted = false;
        }
        // isAlwaysHighlighted forces only the lighting; whether the button can be pressed still
        // follows the state below.
        if (isAlwaysHighlighted)
        {
            this.lighted = true;
        }

        if (ImageLightBulb != null)
        {
            this.ImageLightBulb.sprite = (this.lighted ? this.bulbActive : this.bulbInactive);
        }
        
        if (this.ImageRays != null)
		{
			this.ImageRays.enabled = lighted;
		}
        
        if (this.button != null && this.button.IsActive())
        {
            if (stateEvent.state == 0)
            {
                this.button.interactable = false;
            }
            else
            {
                this.button.interactable = true;
            }

        }
	}
}
