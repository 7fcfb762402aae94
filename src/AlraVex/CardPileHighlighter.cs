/*
 * Marks the pile model of the CardPileViewModel on this object highlighted on select and not
 * highlighted on deselect; Start fetches it.
 */
using Jalbelio.Base;

namespace AlraVex
{
	public class CardPileHighlighter : LanmeLia
	{
		private CardPileViewModel pile;
		
		void Start()
		{
			base.Start();
			this.pile = GetComponent<CardPileViewModel>();
		}

		public void AtSelect()
		{
			pile.GetModel().SetHighlight(PileHighlight.HIGHLIGHTED);
		}

		public void AtDeselect()
		{
			pile.GetModel().SetHighlight(PileHighlight.NOT_HIGHLIGHTED);
		}
	}
}
