// The engine stand-in is one world per process: the tests share it and run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
