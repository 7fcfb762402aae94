using AlraVex;

/// <summary>
/// The Tower game's tracking (TrackingManagerMHModule "tower"): the default events, labelled by
/// the Tower tournament's round, since the Tower tournament manager has no practice rounds.
/// </summary>
public class TrackingManagerTower : TrackingManager
{
    protected override string GetTournamentTrackingLabel(int customRoundNumber = 0, bool granularValues = false)
    {
        if (customRoundNumber != 0)
        {
            return string.Format("Round {0}", customRoundNumber);
        }
        if (tournamentManager == null || tournamentManager.GetCurrentTournamentModel() == null)
        {
            return "Tower";
        }
        return string.Format("Round {0}", tournamentManager.GetCurrentTournamentModel().GetRoundNumber());
    }

    protected override void AtHintAnimationStart(BoardChannel.HintAnimationStart e)
    {
        afterMagicHint = false;
        if (e.type == HintPowerUp.HintType.Magic)
        {
            if (GameKlondikeBase.Instance == null || GameKlondikeBase.Instance.GetUserBoard() == null)
            {
                afterMagicHint = true;
            }
            LogEvent("Magic", "Magic hint", GetTournamentTrackingLabel());
        }
    }
}
