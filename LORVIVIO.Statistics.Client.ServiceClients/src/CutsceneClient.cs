/*
 * Gives callers a typed client for the cutscene asset service. Each contract method builds a
 * lambda that makes the one matching call on Channel, hands it to ExecuteCommand, and returns what
 * ExecuteCommand yields. The class both derives from ClientBaseEx over ICutsceneService and
 * implements that interface, so it can stand in wherever the contract is expected.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    public class CutsceneClient : ClientBaseEx<ICutsceneService>, ICutsceneService
    {
        #region Constructor(s)
        public CutsceneClient()
            : base()
        {
        }

        /// <summary>
        /// The flag is passed unchanged to the base constructor; this class never reads it itself.
        /// </summary>
        public CutsceneClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetServiceBase<CutsceneDto, CutsceneDtos> Implementation
        public CutsceneDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }

        public CutsceneDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByIdentifier(identifier);
            });
        }

        public void PutAssets(CutsceneDtos dtos)
        {
            // PutAssets yields nothing, so the lambda given to ExecuteCommand has no return value
            // and nothing is passed back.
            ExecuteCommand(() =>
            {
                Channel.PutAssets(dtos);
            });
        }

        public CutsceneDto PutAsset(String identifier, CutsceneDto dto)
        {
            return ExecuteCommand(() =>
            {
                return Channel.PutAsset(identifier, dto);
            });
        }

        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() =>
            {
                Channel.DeleteAsset(identifier);
            });
        }
        #endregion // IGameAssetServiceBase<CutsceneDto, CutsceneDtos> Implementation
    } // CutsceneClient
}
