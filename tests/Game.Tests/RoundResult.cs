/*
 * A fixed end-of-round result built from a result type and a score. Win and loss come from the
 * result type alone, and both card counts always return 0.
 */
namespace Game.Tests
{
    /// <summary>A round's result as the board reports it.</summary>
    class RoundResult : IEndGameResult
    {
        readonly ResultType result; readonly long score;
        public RoundResult(ResultType result, long score) { this.result = result; this.score = score; }
        public ResultType GetResult() { return result; }
        public long GetLocalUserScore() { return score; }
        public bool IsAnyWin() { return result == ResultType.Won; }
        public bool IsAnyLose() { return result == ResultType.Lost; }
        public int GetLocalUserCardsSent() { return 0; }
        public int GetLocalUserCardsSentFirst() { return 0; }
    }
}
