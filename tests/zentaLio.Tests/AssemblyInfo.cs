// The program's classes share static state (folders, loggers, the running app): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
