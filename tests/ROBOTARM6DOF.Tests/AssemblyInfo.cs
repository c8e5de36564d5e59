using Xunit;

// The forms, the serial stand-ins and the TCP server on port 8080 are shared by the whole
// process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
