using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
	/// <summary>
	/// Represent a Perforce Batch Processing Job; utilising the P4 results tagging system
	/// functionality available in the P4.NET interface.
	/// </summary>
	/// <description>
	/// This class enables us to more efficiency run a series of Perforce commands and post
	/// process the results including the ability to run them in a number of coallescing 
	/// so only one process it spawned to run the batch.
	/// 
	/// The coallesce algorithm is as follows:
	///     1. All commands in the batch list are stepped through.
	///     2. For each command we look the next command in the list up to check if it 
	///        needs coallescing.
	///     3. For each following command we check if can be coallesced.
	///     4. If it can the command is removed from the following commands output list 
	///        and placed in the output list for the current command.
	///     5. Once all the following command are checked the current one is pushed back 
	///        into the output list.
	///        
	/// Some notes on the difference between clientspec parameters in p4 output. These came
	/// from the Perforce mailing list.
	/// 
	/// p4 clients -e <name>
	///     Reason for view for the client root e.g. not under the root or file does not 
	///     exist.
	/// 
	/// p4 client -o <root name>
	///     depotFile<0> (client root is under or equal to this)
	///     clientFile<0> (file path in perforce client syntax)
	///     path<0> (file location on this client machine, could be on another en environment,
	///         will depend if sync'ed from another machine.)
	///     
	/// p4 client -o <client name>
	///     root<0> (client spec root directory for source machine)
	///     Host<0> (name of the machine if the server doesn't know about this client name)
	/// </description>
	public sealed class P4Batch : IDisposable
	{
		#region private inner classes
		/// <summary>
		/// Inner class used to specify information about individual batch commands.
		/// </summary>
		private sealed class P4BatchCommand
		{
			#region Properties
			/// <summary>
			/// Unique id for this command
			/// </summary>
			public Guid Id
			{
				get;
				private set;
			}

			/// <summary>
			/// Perforce command to execute. e.g. "Sync"
			/// </summary>
			public String Command
			{
				get;
				private set;
			}

			/// <summary>
			/// Arguments to the above command.
			/// </summary>
			public String[] Arguments
			{
				get;
				private set;
			}
			#endregion // Properties

			#region Constructor(s)
			/// <summary>
			/// Constructor; takes the universally unique identifier being used
			/// to track the command results.
			/// </summary>
			internal P4BatchCommand(Guid id, String cmd, String[] args)
			{
				this.Id = id;
				this.Command = cmd;
				this.Arguments = args;
			}
			#endregion // Constructor(s)
		}
		#endregion // Inner class

		#region Private Member Data
		/// <summary>
		/// Reference to the P4 object.
		/// </summary>
		private P4 _p4;

		/// <summary>
		/// List of P4 batch commands
		/// </summary>
		private List<P4BatchCommand> _commands;

		/// <summary>
		/// List of P4 command results
		/// </summary>
		private IDictionary<Guid, P4CommandResult> _results;
		#endregion // Private Member Data

		#region Properties
		/// <summary>
		/// Name of the batch job
		/// </summary>
		public String Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether the batch is complete with the
		/// results available or not
		/// </summary>
		public bool Executed
		{
			get;
			private set;
		}
		#endregion // Properties

		#region Constructor(s)

		/// <summary>
		/// Constructor; requires and active P4 object for execution and a name
		/// for the batch job.
		/// </summary>
		public P4Batch(P4 p4, System.String name)
		{
			this.Executed = false;
			this.Name = name;
			this._p4 = p4;
			this._commands = new List<P4BatchCommand>();
			this._results = new Dictionary<Guid, P4CommandResult>();
		}

		#endregion // Constructor(s)

		#region Controller Methods
		/// <summary>
		/// Dispose of the batch; executes the commands if not yet executed.
		/// </summary>
		public void Dispose()
		{
			// Disposing runs any pending commands, so a batch wrapped in a using block executes at
			// scope exit; a failed command there does not stop the commands after it.
			if (this.Executed == false)
				this.Execute(P4BatchExecutionMode.ContinueOnError);
		}

		/// <summary>
		/// Add a new command to the batch list; checks against the previous
		/// command to see if it is possible to coallesce them together efficiently.
		/// </summary>
		public Guid Add(
			String cmd,
			params String[] arguments)
		{
			// Commands added after execution are dropped; Guid.Empty tells the caller nothing was
			// queued.
			if (this.Executed == true)
				return (Guid.Empty);

			lock (this._commands)
			{
				// Check coallesce
				P4BatchCommand previousCmd = this._commands.LastOrDefault();
				// Only the last queued command is a merge candidate, so a different command in
				// between prevents merging.
				if (previousCmd != null && cmd.Equals(previousCmd.Command, StringComparison.OrdinalIgnoreCase))
				{
					// Flags must match in order and count, ignoring case, e.g. "-f a" then "-f b"
					// merge into "-f a b", while "-f a" then "-n b" do not.
					IEnumerable<String> existingFlags = previousCmd.Arguments.Where(
						arg => arg.StartsWith("-"));
					IEnumerable<String> newFlags = arguments.Where(
						arg => arg.StartsWith("-"));
					if (existingFlags.SequenceEqual(newFlags, StringComparer.OrdinalIgnoreCase))
					{
						// These commands are coallesceable
						List<String> args = new List<String>(previousCmd.Arguments);
						IEnumerable<String> nonFlags = 
							arguments.Where(arg => (false == arg.StartsWith("-")));
						args.AddRange(nonFlags);

						// The merged command replaces the previous one and keeps its Id, so both
						// callers get the same Guid and share one result.
						this._commands.RemoveAt(this._commands.Count - 1);
						return (this.EnqueueCommand(previousCmd.Id, cmd, args.ToArray()));
					}
					else
					{
						return (this.EnqueueCommand(cmd, arguments));
					}
				}
				else
				{
					return (this.EnqueueCommand(cmd, arguments));
				}
			}
		}

		/// <summary>
		/// Add a new command to the batch list using an enumeration rather
		/// than a string.
		/// </summary>
		/// <description>
		/// The enumeration will be cast to a string so must have the same name
		/// as the perforce command in lower case.
		/// </description>
		public Guid Add(
			P4CommandOp cmd,
			params String[] arguments)
		{
			// Depends on the enum member name lowercased being the command name, e.g. Where
			// becomes "where".
			String value = cmd.ToString().ToLower();
			return (Add(value, arguments));
		}

		/// <summary>
		/// Batch execute the Perforce commands in a single blocking operation.
		/// </summary>
		/// <description>
		/// This call will block the calling thread until all Perforce actions 
		/// in the batch job have completed.
		/// </description>
		public bool Execute(
			P4BatchExecutionMode mode)
		{
			bool result = true;

			// Shares the lock with Add so no command can be queued while the batch is running.
			lock (this._commands)
			{
				// A second Execute returns false without running anything again.
				if (this.Executed == true)
					return (false);

				foreach (P4BatchCommand p4Cmd in this._commands)
				{
					try
					{
						P4CommandResult res = this._p4.Run(p4Cmd.Command, p4Cmd.Arguments);
						this._results.Add(p4Cmd.Id, res);
						// Once any command fails, the result stays false for the rest of the
						// batch.
						result &= res.Success;

						// Outside ContinueOnError mode the loop stops at the first failed result;
						// later commands get no entry in the results.
						if ((P4BatchExecutionMode.ContinueOnError != mode) &&
							(false == result))
						{
							break;
						}
					}
					catch (P4Exception ex)
					{
						result = false;
						if ((P4BatchExecutionMode.ContinueOnError != mode) &&
							(false == result))
						{
							String message = String.Format(
								"Perforce command batch failed.");
							throw new PerforceException(message, ex);
						}
					}
				}
				// Set only when the loop finishes or breaks, not when an exception escapes.
				this.Executed = true;
			}

			return (result);
		}
		#endregion // Controller Methods

		#region Private Methods
		/// <summary>
		/// Private method; adding a new command to the internal command
		/// list.
		/// </summary>
		private Guid EnqueueCommand(String cmd, String[] arguments)
		{
			Guid id = Guid.NewGuid();
			return (EnqueueCommand(id, cmd, arguments));
		}


		/// <summary>
		/// Private method; adding a new command to the internal command
		/// list.
		/// </summary>
		private Guid EnqueueCommand(Guid id, String cmd, String[] arguments)
		{
			P4BatchCommand batchCmd = new P4BatchCommand(id, cmd, arguments);
			this._commands.Add(batchCmd);
			return (id);
		}
		#endregion // Private Methods
	}
} // LORVIVIO.Interop.Perforce namespace
