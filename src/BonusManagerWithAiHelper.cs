/*
 * Overrides the opponent check to look for the exact card, same value and suit, among the
 * trackPoints keys of each other player.
 */
using AlraVex;

public class BonusManagerWithAiHelper : BonusManager
{
	public override bool HasOpponentScoredFirst(Card card, Player player)
	{
		bool opponentScoredfirst = false;

		foreach (Player p in playerList)
		{
			if (p == player) continue;

			foreach (Card item in p.gameData.trackPoints.Keys)
			{
				if(item.Value == card.Value && item.Suit == card.Suit)
				{
					opponentScoredfirst = true;
					break;
				}
			}
		}

		return opponentScoredfirst;
	}
}
