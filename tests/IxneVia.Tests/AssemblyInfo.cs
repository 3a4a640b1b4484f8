using Xunit;

// The tests start local web servers and the client code blocks on their answers; run side by side
// under Mono they starve its thread pool and time out.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
