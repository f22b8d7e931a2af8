using RepartosNet;
using Xunit;

namespace RepartosNet.Tests
{
    /// <summary>
    /// The customer code that the Filtro dialog writes back into its box and looks up in ges10.
    /// </summary>
    public class GBbasTests
    {
        [Fact]
        public void Rellena_CodigoCliente_BuildsTheAccountFromTheTypedDigits()
        {
            Assert.Equal("4300012345", GBbas.Rellena_CodigoCliente("12.345"));
        }

        [Fact]
        public void Rellena_CodigoCliente_KeepsAFullCodeAndGivesEmptyForNull()
        {
            Assert.Equal("4300012345", GBbas.Rellena_CodigoCliente("4300012345"));
            Assert.Equal("", GBbas.Rellena_CodigoCliente(null));
        }
    }
}
