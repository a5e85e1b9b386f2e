/*
 * Builds IPNetwork values from CIDR strings and checks the derived mask, the network address,
 * address membership and the rejection of malformed notation.
 */
using System;
using System.Net;
using LORVIVIO.Base.Net;
using Xunit;

namespace LORVIVIO.Tests.Base.Net
{
    /// <summary>
    /// Studio networks given in CIDR notation.
    /// </summary>
    public class SubnetMaskTests
    {
        [Fact]
        public void NetworkContainsOnlyItsAddresses()
        {
            IPNetwork network = new IPNetwork("10.1.77.5/17");

            Assert.Equal(IPAddress.Parse("255.255.128.0"), network.SubnetMask);
            Assert.Equal(IPAddress.Parse("10.1.0.0"), network.Network);
            Assert.True(network.ContainsAddress(IPAddress.Parse("10.1.127.255")));
            Assert.False(network.ContainsAddress(IPAddress.Parse("10.1.128.0")));
            Assert.True(new IPNetwork("fd00::/8").ContainsAddress(IPAddress.Parse("fd12::1")));
            // Without a prefix the network holds only the given address, so its neighbour falls
            // outside it.
            Assert.False(new IPNetwork("192.168.0.1").ContainsAddress(IPAddress.Parse("192.168.0.2")));
        }

        /// <summary>
        /// A prefix above 32, a negative prefix, a non-numeric address and a second slash must each
        /// throw FormatException.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.0/33")]
        [InlineData("10.0.0.0/-1")]
        [InlineData("ten/8")]
        [InlineData("10.0.0.0/8/8")]
        public void InvalidNotationIsRejected(String cidr)
        {
            Assert.Throws<FormatException>(() => new IPNetwork(cidr));
        }
    }
}
