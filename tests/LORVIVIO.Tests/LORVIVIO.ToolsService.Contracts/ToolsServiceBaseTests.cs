/*
 * Checks the service base class's lifecycle through a small subclass whose start can be made to
 * throw. Start moves the service to Running and Stop to Stopped, and each change raises
 * PropertyChanged for Status. An exception from OnStart leaves the service Faulted and is logged
 * as an error instead of escaping. The LogFactory collection keeps this test from running
 * alongside others that use the shared log factory.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.ToolsService.Contracts;
using Xunit;

namespace LORVIVIO.Tests.ToolsServiceContracts
{
    [Collection("LogFactory")]
    public class ToolsServiceBaseTests
    {
        private sealed class Service : ToolsServiceBase
        {
            /// <summary>
            /// While this is null, OnStart returns normally. Setting it makes the next Start fail
            /// with that exception.
            /// </summary>
            public Exception StartFault;

            protected override void OnStart(IUniversalLog log, IConfig config)
            {
                if (StartFault != null)
                {
                    throw StartFault;
                }
            }

            protected override void OnStop(IUniversalLog log)
            {
            }
        }

        [Fact]
        public void StartRunsStopStopsAndAFailedStartFaultsAndIsLogged()
        {
            IUniversalLog log = LogFactory.CreateUniversalLog("tools_service");
            Service service = new Service();
            List<String> changed = new List<String>();
            service.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            service.Start(log, null);
            Assert.Equal(ServiceState.Running, service.Status);
            service.Stop(log);
            Assert.Equal(ServiceState.Stopped, service.Status);
            // There are exactly two notifications, one for each state change, and both name
            // Status.
            Assert.Equal(new[] { "Status", "Status" }, changed);
            Assert.False(log.HasErrors);

            service.StartFault = new InvalidOperationException("port in use");
            // Start does not pass the fault on to the caller: the service ends up Faulted and the
            // error goes into log.
            service.Start(log, null);
            Assert.Equal(ServiceState.Faulted, service.Status);
            Assert.True(log.HasErrors);
        }
    }
}
