// Stand-in for UnityEngine.Assertions and UnityEngine.Profiling: the game imports Assertions and
// calls none of its members; it switches the Profiler on, which records nothing here.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
    }
}
