using System;
using System.Threading.Tasks;
using System.ServiceModel;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts
{
	/// <summary>
	/// Profile session tracking service communication interface.
	/// </summary>
	[ServiceContract(Namespace = "http://schemas.toolsuite.example/2015/services/Statistics")]
	public interface IProfileSessionService :
		LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server.IProfileSessionService
	{
		#region Client Methods
		/// <summary>
		/// Track profile session
		/// </summary>
		/// <param name="profileSessionDto">
		/// Profile session information.
		/// </param>
		[OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IProfileSessionService/AddSession", IsOneWay = true)]
		Task AddSessionAsync(LORVIVIO.Services.Statistics.Contracts.DataContracts.
			ProfileSession profileSessionDto);

		#endregion // Client Methods
	}

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts namespace
