using Xunit;

// The game keeps one session, one rules table and one engine scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
