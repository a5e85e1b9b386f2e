/*
 * Drives VersionValidatingBehavior's dispatch-side inspectors by hand, without opening a service
 * host, to check which client version headers a service of version 2.3 accepts. Each call builds a
 * fresh behaviour and dispatcher, so the tests share no state.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Services.Configuration.ServiceModel.Behaviors;
using Xunit;
using ContractVersion = LORVIVIO.Services.Configuration.ServiceModel.Contracts.Version;

namespace LORVIVIO.Tests.ServicesConfiguration
{
    public class VersionValidatingBehaviorTests
    {
        /// <summary>
        /// Runs a request with the given client version header (none when null) through the
        /// dispatch side of a service of version 2.3.
        /// </summary>
        private static void Receive(Version clientVersion)
        {
            VersionValidatingBehavior behaviour = new VersionValidatingBehavior(null, new ContractVersion(new Version(2, 3, 0, 0)));
            EndpointDispatcher dispatcher = new EndpointDispatcher(new EndpointAddress("http://127.0.0.1/Service"), "IService", "urn:test");
            // Applying the behaviour is what puts its message inspectors on the dispatcher, and
            // the loop below runs whatever it added.
            behaviour.ApplyDispatchBehavior(null, dispatcher);

            Message request = Message.CreateMessage(MessageVersion.Soap11, "urn:test/IService/Operation");
            if (clientVersion != null)
                request.Headers.Add(MessageHeader.CreateHeader(VersionValidatingBehavior.HeaderName, ContractVersion.XmlNamespace, new ContractVersion(clientVersion)));
            // A refused version surfaces as a FaultException thrown out of AfterReceiveRequest,
            // which is what the refusal test catches.
            foreach (IDispatchMessageInspector inspector in dispatcher.DispatchRuntime.MessageInspectors)
                inspector.AfterReceiveRequest(ref request, null, null);
        }

        [Fact]
        public void ServesClientsOfTheSameMajorVersionUpToItsOwnMinorVersion()
        {
            Receive(new Version(2, 3, 9, 9));
            Receive(new Version(2, 0, 0, 0));
            // A request without the version header is accepted, not treated as a mismatch.
            Receive(null);
        }

        [Fact]
        public void RefusesClientsOfAnotherMajorVersionOrANewerMinorVersion()
        {
            // Cases in order: an older major, a newer major, and the same major with a minor one
            // above the service's 3.
            Assert.Throws<FaultException>(() => Receive(new Version(1, 3, 0, 0)));
            Assert.Throws<FaultException>(() => Receive(new Version(3, 0, 0, 0)));
            Assert.Throws<FaultException>(() => Receive(new Version(2, 4, 0, 0)));
        }
    }
}
