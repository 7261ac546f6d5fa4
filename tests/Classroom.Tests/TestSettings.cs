// The loopback servers of the tests run one at a time, so no test waits on another's load.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
