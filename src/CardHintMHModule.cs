using Jalbelio.Framework.Modules;

/// <summary>
/// Which card hints SolitaireBoardCardHint shows over piles: a king over an empty tableau pile,
/// the next card of a foundation, and the card a tableau card waits for.
/// </summary>
public class CardHintMHModule : MHModule
{
	public MHModuleProperty empty_plie_hint_active = new MHModuleProperty("empty_plie_hint_active", true);
	public MHModuleProperty foundation_hint_active = new MHModuleProperty("foundation_hint_active", true);
	public MHModuleProperty regular_card_hint_active = new MHModuleProperty("regular_card_hint_active", true);

	public CardHintMHModule() : base()
	{
	}
}
