using Xunit;

// The engine and the game keep their state in singletons (World, Switchboard, the game manager), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
