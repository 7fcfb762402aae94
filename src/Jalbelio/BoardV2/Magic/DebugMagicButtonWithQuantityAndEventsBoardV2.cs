/*
 * A debug magic button that publishes a magic action from the button whenever the board and its
 * bus exist. Unlike the base AtTouch, it never consults the input blocker and always uses the
 * FromMagicButton style, ignoring the animationStyle field.
 */
using Jalbelio.BoardV2;

namespace Jalbelio.BoardV2.Magic
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.UI.Button))]
    public class DebugMagicButtonWithQuantityAndEventsBoardV2 : MagicButtonWithQuantityAndEventsBoardV2
    {
        protected override void AtTouch()
        {
            if (myBoard == null || myBoard.managers == null || myBoard.myBus == null)
            {
                Logger.Warn("Game is not running but Magic is pressed.");
            }
            else
            {
                try
                {
                    // Exceptions from subscribers are logged, not rethrown, so a failing handler
                    // cannot break the touch path.
                    myBoard.myBus.Publish<BoardV2Channel.MagicActionEvent>(new BoardV2Channel.MagicActionEvent(false, BoardV2Channel.MagicActionEvent.MagicAnimationStyle.FromMagicButton));
                }
                catch (System.Exception exception)
                {
                    UnityEngine.Debug.LogException(exception);
                }
            }
        }
    }
}
