/*
 * Asks for the Perforce password on the console, echoing asterisks, and tries to log in with it up
 * to three times. It returns true on the first successful login and false once every attempt
 * fails.
 */
using System;
using System.Text;
using System.Security.Principal;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
	public static class P4Login
	{
		#region Member Methods
		public static bool CommandLinePasswordPrompt(P4 p4)
		{
			const int MaxErrorAttempts = 3;

			string title = String.Format(@"You are not logged into P4. User is {0}@{1}.", p4.Username, p4.ClientName);
			string lineseperator = new string('*', title.Length);
			Console.WriteLine(lineseperator);
			Console.WriteLine(title);
			Console.WriteLine(lineseperator);

			int attempt = 0;
			for (; attempt < MaxErrorAttempts; ++attempt)
			{
				Console.Write("Enter password: ");

				StringBuilder passStorage = new StringBuilder();
				while (true)
				{
					// Passing true keeps the typed key off the screen, and only Enter ends the
					// entry.
					ConsoleKeyInfo i = Console.ReadKey(true);
					if (i.Key == ConsoleKey.Enter)
					{
						break;
					}
					else if (i.Key == ConsoleKey.Backspace)
					{
						if (passStorage.Length > 0)
						{
							passStorage.Remove(passStorage.Length - 1, 1);
							// Backspace, space, backspace erases the last asterisk on screen.
							Console.Write("\b \b");
						}
					}
					else
					{
						passStorage.Append(i.KeyChar);
						Console.Write("*");
					}
				}
				Console.WriteLine("\nLogging in...");

				// A P4Exception from Login counts as a failed attempt, the same as a false result.
				try
				{
					if (p4.Login(passStorage.ToString()))
					{
						// Login OK.
						return true;
					}
				}
				catch (P4Exception)
				{
                    // Ignore
				}
				Console.WriteLine("Could not log in with the specified password. Please try again.");
			}
			// After the loop, attempt equals MaxErrorAttempts, so this prints 3.
			Console.WriteLine("Unable to login after {0} attempts", attempt);
			return false;			
		}
		#endregion // Member Methods
	}
} // LORVIVIO.Interop.Perforce namespace
