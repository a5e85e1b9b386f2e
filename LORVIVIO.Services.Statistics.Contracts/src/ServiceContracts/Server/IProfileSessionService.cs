/*
 * Server-side contract with a single one-way operation that stores a profile session. The client
 * contract of the same name inherits it and adds an async variant whose explicit action equals
 * this operation's default action.
 */
using System.ServiceModel;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server
{
	/// <summary>
	/// Server service contract for the profile session service.
	/// </summary>
	[ServiceContract(Namespace = "http://schemas.toolsuite.example/2015/services/Statistics")]
	public interface IProfileSessionService
	{
		[OperationContract(IsOneWay = true)]
		void AddSession(LORVIVIO.Services.Statistics.Contracts.DataContracts.ProfileSession profileSessionDto);
	}

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server namespace
