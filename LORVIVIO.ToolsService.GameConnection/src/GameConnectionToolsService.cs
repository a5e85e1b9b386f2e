/*
 * Hosts the game connection service as a pluggable tools service. The class is exported so it can
 * be discovered as an IToolsService. On start it reads the game connection configuration, builds a
 * GameConnectionService for the default server and opens a WCF host around that one instance. On
 * stop it closes the host.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.GameConnection;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.GameConnection.Contracts.ServiceContracts;
using LORVIVIO.ToolsService.Contracts;
using LORVIVIO.ToolsService.GameConnection.Services;
using LORVIVIO.ToolsService.GameConnection.Resources;

namespace LORVIVIO.ToolsService.GameConnection
{

    /// <summary>
    /// Export lets a MEF composition container find this class through the IToolsService contract.
    /// </summary>
    [Export(typeof(IToolsService))]
    class GameConnectionToolsService : ToolsServiceBase, IToolsService
    {
        IGameConnectionService _gameConnectionService;
        ServiceHost _host;

        public GameConnectionToolsService()
        {
            this.ServiceName = StringTable.GameConnectionServiceName;
            this.Description = StringTable.GameConnectionServiceDescription;
        }

        protected override void OnStart(IUniversalLog log, IConfig config)
        {
            log.DebugCtx(this.ServiceName, "GameConectionToolsService::OnStart()");

            GameConnectionConfig connectionConfig = new GameConnectionConfig(config);

            IServer server = connectionConfig.DefaultServer;
            _gameConnectionService = new GameConnectionService(log, connectionConfig, server);
            _host = new ConfigServiceHost(_gameConnectionService, server, log);
            
            try
            {
                _host.Open();
            }
            catch(Exception ex)
            {
                log.ToolException(ex, "Exception starting WCF GameConnectionService.");
                // Rethrowing after logging keeps the original exception and stack trace, and lets
                // the start failure reach the caller.
                throw;
            }
        }

        protected override void OnStop(IUniversalLog log)
        {
            log.DebugCtx(this.ServiceName, "GameConectionToolsService::OnStop()");

            // _host stays null if OnStart never ran, or threw before the host was built, so Close
            // is only called on a host that exists.
            if (_host != null)
            {
                _host.Close();
            }
        }
    }

} // LORVIVIO.ToolsService.GameConnection namespace
