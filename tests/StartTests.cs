using System.IO;
using Start;
using Xunit;

// The plug-in works on one CAD document and static state, as in the host: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsAndPluginComponentSolvesWithNoInputsOrOutputs()
        {
            var text = new StringWriter();
            var host = new Host(text);
            host.PrintInfo();
            host.PrintComponents();
            host.Run(new[] { "component p PluginComponent", "solve p", "print p" });

            Assert.Equal(new System.Guid("00000000-0000-0000-0000-000000000318"), host.Info.Id);
            Assert.Contains("Component PluginComponent: name '319'", text.ToString());
            Assert.Empty(host.Components["p"].Params.Input);
            Assert.Empty(host.Components["p"].Params.Output);
            Assert.Empty(host.Components["p"].RuntimeMessages);
        }
    }
}
