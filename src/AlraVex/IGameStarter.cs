/*
 * Contract with one parameterless method that starts a game.
 */
namespace AlraVex
{
    public interface IGameStarter
    {
        void StartGame();
    }
}
