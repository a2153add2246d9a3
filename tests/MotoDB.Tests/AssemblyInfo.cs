using Xunit;

// All tests share one database: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
