// The tests share port 80, the log file beside the test assembly and ObjectExtensions' static
// hooks, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
