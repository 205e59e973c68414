using Xunit;

// The window tests share the registry and the display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
