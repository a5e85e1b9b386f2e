using LORVIVIO.TechArt.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LORVIVIO.TechArt.Utilities
{
	/// <summary>
	/// Provides utilities for game management functions.
	/// </summary>
	public static class GameUtilities
	{
		/// <summary>
		/// Determines whether the game is running through xlaunch on Xbox One.
		/// </summary>
		public static bool IsDurangoRunning()
		{
			string xdkPath = Environment.GetEnvironmentVariable("DurangoXDK");
			// Without the Xbox One XDK (variable unset or no bin folder), Xbox is reported as not
			// running rather than failing.
			if (xdkPath == null || !Directory.Exists(Path.Combine(xdkPath, "bin")))
			{
				return false;
			}

			Process xbConnect = new Process()
			{
				StartInfo = new ProcessStartInfo(Path.Combine(xdkPath, "bin", "xbconnect.exe"))
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					Arguments = "/QG",
				},
			};

			xbConnect.Start();
			xbConnect.Wait(TimeSpan.FromSeconds(60));
			// Output is read only after the wait, so a console reply that fills the pipe buffer
			// could stall xbconnect until the timeout ends.
			string output = xbConnect.StandardOutput.ReadToEnd();

			// make sure xbconnect is closed, kill it if neccesary.
			if (!xbConnect.HasExited)
			{
				xbConnect.CloseProcessTree();
			}

			// Title is returned by xbconnect. Indicates a title is running.
			return (output.Contains("TITLE:") && !output.Contains("TITLE: Not running") && !output.Contains("TITLE: Unreachable"));
		}

		/// <summary>
		/// Determines whether the game is running locally, or through xlaunch on Xbox One.
		/// </summary>
		public static bool IsRunning()
		{
			// The local process check runs first, so xbconnect is launched only when no local
			// build is found.
			return IsWin64Running() || IsDurangoRunning();
		}

		/// <summary>
		/// Determines whether the game (win64) is running locally, for preview workflow purposes.
		/// </summary>
		public static bool IsWin64Running()
		{
			// Prefix match, case-insensitive, so any process whose name starts with game_win64
			// counts.
			return Process.GetProcesses().Any(process => process.ProcessName.StartsWith("game_win64", StringComparison.OrdinalIgnoreCase));
		}
	}
}
