using Xunit;

// The engine stand-in and the game keep static state (one scene, one event bus): tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
