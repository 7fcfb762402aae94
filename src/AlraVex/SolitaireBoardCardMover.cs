using Jalbelio.Events;

namespace AlraVex
{
    /// <summary>
    /// Card movement
    /// </summary>
    public class SolitaireBoardCardMover : Jalbelio.Base.LanmeLia
    {

        /// <summary>
        /// base.Start is called on purpose, even though this method is private and hides the base
        /// method.
        /// </summary>
        private void Start()
        {
            base.Start();

        }

        // Update is called once per frame
        private void Update()
        {

        }



        /// <summary>
        /// Does nothing at present; callers get no change to views.
        /// </summary>
        public void AtCardMove(CardPileViewModel fromPileView, CardPileViewModel toPileView, CardViewModel cardView)
        {

        }
    }
}
