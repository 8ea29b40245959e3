using Xunit;

// The parts keep host state in statics (the running add-in's name, its settings, the log), as the
// service does for one add-in at a time: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
