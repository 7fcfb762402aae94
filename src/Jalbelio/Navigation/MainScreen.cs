namespace Jalbelio.Navigation
{
    /// <summary>
    /// First screen opened by ManagerStarter; ConfigMain.Default_screen_to_start holds its index.
    /// </summary>
    public enum MainScreen
    {
        Tournament,
        ZeroMagicShopModal,
        TournamentCooldownModal,
        TournamentWinModal,
        FacebookExampleModal,
        GameResultsModal,
        TournamentNoTree,
        PracticeGame
    }
}
