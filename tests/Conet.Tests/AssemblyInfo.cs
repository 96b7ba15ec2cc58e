// ConetManager is a singleton and the stand-ins hold fixed ports, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
