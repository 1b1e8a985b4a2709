using Xunit;

namespace common.Tests.Gateway
{
    /// <summary>
    /// The tests that start a GSAP gateway stand-in: it listens on the gateway's fixed port, so they must not run in
    /// parallel. Put every such test class in this collection: [Collection(GatewayCollection.Name)].
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class GatewayCollection
    {
        /// <summary>
        /// xUnit runs the test classes of one collection one after another, never in parallel.
        /// </summary>
        public const string Name = "GSAP gateway stand-in";
    }
}
