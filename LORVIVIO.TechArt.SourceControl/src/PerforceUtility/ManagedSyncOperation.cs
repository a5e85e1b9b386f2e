using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.TechArt.SourceControl.PerforceUtility
{
	/// <summary>
	/// Run p4.exe sync command
	/// </summary>
	public class ManagedSyncOperation
	{
		/// <summary>
		/// File update size in GiB
		/// </summary>
		public double CurrentDataSizeInGigaBytes => (CurrentFileAddSizeInBytes / (float)(1024 * 1024 * 1024)) + (CurrentFileUpdateSizeInBytes / (float)(1024 * 1024 * 1024));

		/// <summary>
		/// p4.exe process executed commands
		/// </summary>
		public ExecutedCommand[] ExecutedCommands
		{
			get
			{
				// The worker thread adds entries under this lock, so readers get a snapshot copy
				// instead of a list that may change while being enumerated.
				lock (ExecutedCommandList)
				{
					return ExecutedCommandList.ToArray();
				}
			}
		}

		/// <summary>
		/// Background worker busy status
		/// </summary>
		public bool InProgress => _backgroundWorker != null && _backgroundWorker.IsBusy;

		/// <summary>
		/// Background worker progress in percent
		/// </summary>
		public double OverallProgressPercent
		{
			get
			{
				// A zero total means the estimate found nothing to transfer, or has not run yet,
				// so progress reports 100 rather than dividing by zero.
				if (TotalDataSizeInGigaBytes != 0)
				{
					return (CurrentDataSizeInGigaBytes / TotalDataSizeInGigaBytes) * 100f;
				}

				return 100;
			}
		}

		/// <summary>
		/// Estimated remaining time
		/// </summary>
		public string RemainingTimeString
		{
			get
			{
				// Below 0.1 percent, seconds divided by percent is too large and unstable to give
				// a useful estimate.
				if (InCalculatingStage || OverallProgressPercent < 0.1)
				{
					return "Calculating";
				}

				if (OverallProgressPercent >= 100)
				{
					return "Completed";
				}

				// Each read of this property adds a sample, so the smoothing window is the last 40
				// reads, not a span of time, and polling faster shortens it.
				_secondsPerPercentTrackingQueue.Enqueue(RunningTimespan.TotalSeconds / OverallProgressPercent);
				if (_secondsPerPercentTrackingQueue.Count > 40)
				{
					_secondsPerPercentTrackingQueue.Dequeue();
				}
				double averageSecondsPerPercent = _secondsPerPercentTrackingQueue.Average();
				double remainingPercent = 100 - OverallProgressPercent;
				// The estimate is rounded to the nearest 5 seconds to stop the display flickering;
				// for example, 37.4 percent left at 2.1 s per percent is 78.5 s, shown as 1
				// Minutes 20 Seconds.
				TimeSpan remainingTimeSpan = TimeSpan.FromSeconds(Math.Round((remainingPercent * averageSecondsPerPercent) / 5) * 5);
				// Anything that rounds down to 0 seconds lands here before it can be shown as "0
				// Seconds".
				if (remainingTimeSpan.TotalSeconds < 1)
				{
					return "Please wait";
				}
				if (remainingTimeSpan.TotalSeconds < 60)
				{
					return string.Format("{0:0} Seconds", remainingTimeSpan.TotalSeconds);
				}

				return string.Format("{0:0} Minutes {1:0} Seconds", Math.Floor(remainingTimeSpan.TotalMinutes), remainingTimeSpan.Seconds);
			}
		}

		/// <summary>
		/// Background worker elapsed time since the last operation
		/// </summary>
		public TimeSpan RunningTimespan => DateTime.Now - StartTime;

		/// <summary>
		/// File transfer speed in MiB/s
		/// </summary>
		public double TransferSpeedInMegaBytesPerSecond => ((CurrentFileAddSizeInBytes / RunningTimespan.TotalSeconds) + (CurrentFileUpdateSizeInBytes / RunningTimespan.TotalSeconds)) / (1024 * 1024);

		/// <summary>
		/// File transfer speed string
		/// </summary>
		public string TransferSpeedString => string.Format("{0:0.0} MB/s", TransferSpeedInMegaBytesPerSecond);

		// Visible states
		/// <summary>
		/// Current add file count
		/// </summary>
		public uint CurrentFileAddCount { get; private set; }

		/// <summary>
		/// Current add file size
		/// </summary>
		public ulong CurrentFileAddSizeInBytes { get; private set; }

		/// <summary>
		/// Current file path
		/// </summary>
		public string CurrentFilePath { get; private set; }

		/// <summary>
		/// Current file progress
		/// </summary>
		public double CurrentFileProgress { get; private set; }

		/// <summary>
		/// Current remove file count
		/// </summary>
		public uint CurrentFileRemoveCount { get; private set; }

		/// <summary>
		/// Current update file count
		/// </summary>
		public uint CurrentFileUpdateCount { get; private set; }

		/// <summary>
		/// Current update file size
		/// </summary>
		public ulong CurrentFileUpdateSizeInBytes { get; private set; }

		/// <summary>
		/// Current end time
		/// </summary>
		public DateTime EndTime { get; private set; }

		/// <summary>
		/// Whether in calculating state
		/// </summary>
		public bool InCalculatingStage { get; private set; }

		/// <summary>
		/// Current start time
		/// </summary>
		public DateTime StartTime { get; private set; }

		/// <summary>
		/// Current sync command
		/// </summary>
		public string SyncCommand { get; private set; }

		/// <summary>
		/// Total data size in GiB
		/// </summary>
		public double TotalDataSizeInGigaBytes { get; private set; }

		/// <summary>
		/// Total add file count
		/// </summary>
		public uint TotalFileAddCount { get; private set; }

		/// <summary>
		/// Total add file size in bytes
		/// </summary>
		public ulong TotalFileAddSizeInBytes { get; private set; }

		/// <summary>
		/// Total remove file count
		/// </summary>
		public uint TotalFileRemoveCount { get; private set; }

		/// <summary>
		/// Total update file count
		/// </summary>
		public uint TotalFileUpdateCount { get; private set; }

		/// <summary>
		/// Total update file size in bytes
		/// </summary>
		public ulong TotalFileUpdateSizeInBytes { get; private set; }

		// Private states
		/// <summary>
		/// Executed Command List
		/// </summary>
		private List<ExecutedCommand> ExecutedCommandList { get; set; }

		/// <summary>
		/// Seconds <-> percent queue
		/// </summary>
		private readonly Queue<double> _secondsPerPercentTrackingQueue = new Queue<double>();

		/// <summary>
		/// Background worker
		/// </summary>
		private BackgroundWorker _backgroundWorker;

		/// <summary>
		/// Perforce root directory
		/// </summary>
		private string _rootDirectory;

		/// <summary>
		/// Completed Event
		/// </summary>
		public event EventHandler Completed = delegate { };

		/// <summary>
		/// Perforce submitSync operation object contructor
		/// </summary>
		/// <param name="syncCommand">Perforce sync command</param>
		/// <param name="p4RootDirectory">Perforce root directory</param>
		public ManagedSyncOperation(string syncCommand, string p4RootDirectory)
		{
			_rootDirectory = p4RootDirectory;
			SyncCommand = syncCommand;
			ExecutedCommandList = new List<ExecutedCommand>();
		}

		/// <summary>
		/// Cancel sync process
		/// </summary>
		public void Cancel()
		{
			if (_backgroundWorker != null && _backgroundWorker.IsBusy)
			{
				_backgroundWorker.CancelAsync();
			}
		}

		/// <summary>
		/// Start sync process
		/// </summary>
		public void Start()
		{
			// This is set before the worker starts so that RemainingTimeString already returns
			// "Calculating" while the -N estimate pass is still running.
			InCalculatingStage = true;

			_backgroundWorker = new BackgroundWorker();
			_backgroundWorker.WorkerReportsProgress = true;
			_backgroundWorker.WorkerSupportsCancellation = true;
			_backgroundWorker.DoWork += BackgroundWorkerDoWork;
			_backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
			_backgroundWorker.RunWorkerAsync();

			// StartTime is set after RunWorkerAsync, so it includes the estimate pass; transfer
			// speed and remaining time are measured from this point.
			StartTime = DateTime.Now;
		}

		/// <summary>
		/// Background worker do work event
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// First, we calculate the total data size. We need this information to estimate the remaining time
			using (Process process = Process.Start(new ProcessStartInfo()
													{
														WorkingDirectory = _rootDirectory,
														FileName = "p4",
														UseShellExecute = false,
														RedirectStandardOutput = true,
														WindowStyle = ProcessWindowStyle.Hidden,
														Arguments = "sync -N " + SyncCommand,
														CreateNoWindow = true
													}))
			{
				// The whole preview output is read before WaitForExit, since waiting first could
				// deadlock once the redirected pipe buffer fills.
				string input = process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				using (StringReader stringReader = new StringReader(input))
				{
					while (stringReader.Peek() != -1)
					{
						// Split string "info: Server network estimates: files added/updated/deleted=?/?/?, bytes added/updated=?/?"
						string[] lineItems = stringReader.ReadLine().Split(new string[] { "Server network estimates: files added/updated/deleted=", ", bytes added/updated=" }, StringSplitOptions.RemoveEmptyEntries);
						// Each line is assumed to hold the estimate in the form "a/u/d" and then
						// "ba/bu"; a line in any other shape makes the indexing or the Parse calls
						// throw.
						string[] fileItems = lineItems[0].Split('/');
						// The counts are accumulated across all lines, so a sync spec that reports
						// more than one estimate line gets summed totals.
						TotalFileAddCount += uint.Parse(fileItems[0]);
						TotalFileUpdateCount += uint.Parse(fileItems[1]);
						TotalFileRemoveCount += uint.Parse(fileItems[2]);

						string[] sizeItems = lineItems[1].Split('/');
						TotalFileAddSizeInBytes += ulong.Parse(sizeItems[0]);
						TotalFileUpdateSizeInBytes += ulong.Parse(sizeItems[1]);
					}
				}

				TotalDataSizeInGigaBytes = (TotalFileAddSizeInBytes / (float)(1024 * 1024 * 1024)) + (TotalFileUpdateSizeInBytes / (float)(1024 * 1024 * 1024));
			}

			// Second, we perform the sync operation
			using (Process process = Process.Start(new ProcessStartInfo()
													{
														WorkingDirectory = _rootDirectory,
														FileName = "p4",
														UseShellExecute = false,
														RedirectStandardOutput = true,
														WindowStyle = ProcessWindowStyle.Hidden,
														Arguments = "-s -z tag sync " + SyncCommand,
														CreateNoWindow = true
													}))
			{
				// RealTime priority usually needs administrator rights; without them Windows may
				// give the process High priority instead.
				process.PriorityClass = ProcessPriorityClass.RealTime;
				// This is cleared only once the estimate totals are final, so progress is never
				// computed against a partial total.
				InCalculatingStage = false;

				// Output tags are read out sequentially into echoLine, we assume other channels will not have long delays in command execution
				ExecutedCommand currentCommand = null;
				while (!process.HasExited)
				{
					// Reading asynchronously and polling every 30 ms lets a cancel request kill p4
					// even while it is writing nothing.
					Task<string> readLineTask = process.StandardOutput.ReadLineAsync();
					while (!readLineTask.IsCompleted)
					{
						if (_backgroundWorker.CancellationPending && !process.HasExited)
						{
							process.Kill();
							process.WaitForExit();

							return;
						}

						Thread.Sleep(30);
					}

					string echoLine = readLineTask.Result;
					currentCommand = ProcessOutput(echoLine, currentCommand);
				}

				// Output that was still buffered when p4 exited is drained here, so the trailing
				// tags and the exit: line are not lost.
				while (!process.StandardOutput.EndOfStream)
				{
					string echoLine = process.StandardOutput.ReadLine();
					currentCommand = ProcessOutput(echoLine, currentCommand);
				}
			}
		}

		/// <summary>
		/// BackgroundWorker RunWorkerCompleted Event
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			EndTime = DateTime.Now;
			RaiseCompleted();
		}

		/// <summary>
		/// Add an executed command at once.
		/// </summary>
		/// <param name="executedCommand">p4 command executed</param>
		private void AddExecuteCommand(ExecutedCommand executedCommand)
		{
			// Refresh actions are recorded in the list but add to no counter and no byte total.
			if (executedCommand.Action == ExecutedCommandAction.Delete)
			{
				CurrentFileRemoveCount += 1;
			}

			if (executedCommand.Action == ExecutedCommandAction.Add)
			{
				CurrentFileAddCount += 1;
				CurrentFileAddSizeInBytes += executedCommand.Size;
			}

			if (executedCommand.Action == ExecutedCommandAction.Update)
			{
				CurrentFileUpdateCount += 1;
				CurrentFileUpdateSizeInBytes += executedCommand.Size;
			}

			lock (ExecutedCommandList)
			{
				ExecutedCommandList.Add(executedCommand);
			}
		}

		/// <summary>
		/// Read out p4 log summary
		/// </summary>
		/// <param name="outputLine">Process redirected output</param>
		/// <param name="currentCommand">Currently executing p4 command</param>
		/// <returns></returns>
		private ExecutedCommand ProcessOutput(string outputLine, ExecutedCommand currentCommand)
		{
			if (string.IsNullOrEmpty(outputLine))
			{
				return currentCommand;
			}

			// A depotFile tag opens a new file record, so the previous record, if any, is
			// completed here; the code assumes -z tag prints depotFile first for each file.
			if (outputLine.StartsWith("info1: depotFile "))
			{
				if (currentCommand != null)
				{
					currentCommand.SetCompleted();
					AddExecuteCommand(currentCommand);
				}

				currentCommand = new ExecutedCommand();
				currentCommand.DepotFilePath = outputLine.Replace("info1: depotFile ", "");
			}
			else if (outputLine.StartsWith("info1: clientFile "))
			{
				// The later tags assume a depotFile tag came first; after an error: line resets
				// the record to null, one of them would throw NullReferenceException.
				currentCommand.ClientFilePath = outputLine.Replace("info1: clientFile ", "");
			}
			else if (outputLine.StartsWith("info1: rev "))
			{
				// Revision numbers are not tracked
			}
			else if (outputLine.StartsWith("info1: action "))
			{
				// The order of these checks matters because Contains is a substring test; any
				// action not matched falls through to Add.
				if (outputLine.Contains("update"))
				{
					currentCommand.Action = ExecutedCommandAction.Update;
				}
				else if (outputLine.Contains("delete"))
				{
					currentCommand.Action = ExecutedCommandAction.Delete;
				}
				else if (outputLine.Contains("refreshed"))
				{
					currentCommand.Action = ExecutedCommandAction.Refresh;
				}
				else
				{
					currentCommand.Action = ExecutedCommandAction.Add;
				}
			}
			else if (outputLine.StartsWith("info1: fileSize "))
			{
				currentCommand.Size = ulong.Parse(outputLine.Replace("info1: fileSize ", ""));
			}
			else if (outputLine.StartsWith("error:"))
			{
				// Up-to-date and no-such-file messages count as completion rather than failure.
				if (outputLine.Contains("up-to-date") || outputLine.Contains("- no such file(s)."))
				{
					if (currentCommand != null)
					{
						currentCommand.SetCompleted();
						AddExecuteCommand(currentCommand);
					}
				}
				else
				{
					if (currentCommand != null)
					{
						currentCommand.SetFailed(outputLine.Replace("error: ", ""));
						AddExecuteCommand(currentCommand);
					}
				}

				// The record is cleared after any error so that a later exit: line cannot add it a
				// second time.
				currentCommand = null;
			}
			else if (outputLine.StartsWith("exit:"))
			{
				if (currentCommand != null)
				{
					currentCommand.SetCompleted();
					AddExecuteCommand(currentCommand);
				}
			}

			return currentCommand;
		}

		/// <summary>
		/// Raise completed event
		/// </summary>
		private void RaiseCompleted()
		{
			Completed(this, new EventArgs());
		}
	}
}
