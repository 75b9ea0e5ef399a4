using Xunit;

// Test classes run one after another: libgdiplus, which System.Drawing uses under Mono, is not safe
// for drawing from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
