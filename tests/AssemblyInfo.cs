// The stand-in engine is static like Unity's, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
