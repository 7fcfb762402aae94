namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// What a quest counts. The names are the ones the game server uses.
    /// </summary>
    public enum QuestEvent
    {
        round_won,
        tournament_won,
        win_4k,
        win_4k_round_3,
        win_4k_all_rounds,
        points_150,
        points_154,
        points_150_round_3,
        points_154_round_3,
        use_magic_win_round,
        rematch_won,
        cards_sent_to_foundation,
        bonus_cards_sent,
        first_undo_in_round,
        magic_used
    }
}
