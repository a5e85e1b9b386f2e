using System;

namespace LORVIVIO.TechArt.SourceControl.PerforceUtility
{
	/// <summary>
	/// Perforce command execution info
	/// </summary>
	public class ExecutedCommand
	{
		/// <summary>
		/// Perforce depot path
		/// </summary>
		public string DepotFilePath { get; set; }

		/// <summary>
		/// Perforce client path
		/// </summary>
		public string ClientFilePath { get; set; }

		/// <summary>
		/// The action executed.
		/// </summary>
		public ExecutedCommandAction Action { get; set; }

		/// <summary>
		/// Command execution status
		/// </summary>
		public ExecutedCommandStatus Status { get; set; }

		/// <summary>
		/// Command execution status message
		/// </summary>
		public string StatusMessage { get; set; }

		/// <summary>
		/// File size
		/// </summary>
		public ulong Size { get; set; }

		/// <summary>
		/// The submit start time
		/// </summary>
		public DateTime StartTime { get; private set; }

		/// <summary>
		/// The submit end time
		/// </summary>
		public DateTime EndTime { get; private set; }

		/// <summary>
		/// ExecutedCommand constructor
		/// </summary>
		public ExecutedCommand()
		{
			// Timing starts at construction, so StartTime marks when the depotFile tag was parsed
			// rather than when the transfer itself began.
			StartTime = DateTime.Now;
			Status = ExecutedCommandStatus.InProgress;
		}

		/// <summary>
		/// Use this method to set command status to Completed
		/// </summary>
		public void SetCompleted()
		{
			// EndTime stays at DateTime.MinValue until SetCompleted or SetFailed runs, so EndTime
			// minus StartTime is only meaningful after one of them.
			Status = ExecutedCommandStatus.Completed;
			EndTime = DateTime.Now;
		}

		/// <summary>
		/// Use this method to set command status to Failed
		/// </summary>
		/// <param name="StatusMessage"></param>
		public void SetFailed(string StatusMessage)
		{
			// The parameter shadows the property, which is why the assignment needs this. to reach
			// the property.
			Status = ExecutedCommandStatus.Failed;
			this.StatusMessage = StatusMessage;
			EndTime = DateTime.Now;
		}
	}
}
