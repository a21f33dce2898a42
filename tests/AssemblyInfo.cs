using Xunit;

// The engine keeps its state in static members of Installer: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
