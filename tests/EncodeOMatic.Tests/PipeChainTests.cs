using Xunit;

namespace EncodeOMatic.Tests
{
    /// <summary>How each pipe stands in a chain: its sources and its index translation.</summary>
    public class PipeChainTests
    {
        [Fact]
        public void EveryPipeFindsASourceTwoStagesUp()
        {
            foreach (IPipeFactory factory in PipeFactoryList.GetList().GetFactories())
            {
                StringInput input = new StringInput("41");
                IOutput first = (IOutput)factory.Create();
                IOutput second = (IOutput)factory.Create();
                first.Source = input;
                second.Source = (IInput)first;

                Assert.True(second.HasSource(input), factory.GetName());
                Assert.False(second.HasSource(new StringInput("41")), factory.GetName());
            }
        }
    }
}
