using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.FTUE
{
    /// <summary>
    /// The scene object "TutorialBubbleManager": shows the in-game tutorial bubbles under itself,
    /// one at a time per hint.
    /// </summary>
    public class TutorialBubbleManager : LanmeLia
    {
        public string undoHintKey = "UNDO_HINT";
        public Vector3 undoHintPosition = Vector3.zero;

        private TutorialBubble undoBubble;

        /// <summary>
        /// Shows the undo hint unless it is already showing; it closes at a tap when closeAtClick,
        /// else by itself after its delay.
        /// </summary>
        public void DoUndoHint(bool closeAtClick)
        {
            if (undoBubble != null)
            {
                return;
            }
            undoBubble = TutorialBubble.Create(undoHintKey, undoHintPosition, transform, closeAtClick, null, true, () => { undoBubble = null; });
            undoBubble.Show();
        }
    }
}
