/// <summary>
/// The view model of the game results modal: GameResultsModal starts it and may speed up its
/// animations.
/// </summary>
public interface IGameResultsVM
{
    void Init();

    void SpeedUpAnimations();
}
