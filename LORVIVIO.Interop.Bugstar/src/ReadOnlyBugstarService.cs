/*
 * Service base that logs in with one fixed read-only account given at construction. It uses a
 * BugstarConnection that it builds itself from the three service URIs and the cookie timeout.
 */
using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Bugstar
{
	public class ReadOnlyBugstarService : BugstarServiceBase
	{
		private readonly string _externalReadonlyUserDomain;

		private readonly string _readonlyUserName;
		private readonly string _readonlyUserPassword;

		private readonly BugstarConnection _bugstarConnection;

		protected override IBugstarQueryService BugstarConnection
		{
			get { return _bugstarConnection; }
		}
		
		/// <param name="log"></param>
		/// <param name="restService"></param>
		/// <param name="attachmentService"></param>
		/// <param name="authenticationService"></param>
		/// <param name="projectId"></param>
		/// <param name="authenticationCookieTimeout"></param>
		/// <param name="readonlyUserName"></param>
		/// <param name="readonlyUserPassword"></param>
		/// <param name="externalReadonlyUserDomain"></param>
		public ReadOnlyBugstarService(ILog log, Uri restService, Uri attachmentService, Uri authenticationService,
			uint projectId, int authenticationCookieTimeout,
			string readonlyUserName, string readonlyUserPassword, string externalReadonlyUserDomain)
			: base(projectId)
		{
			_bugstarConnection = new BugstarConnection(restService, attachmentService, authenticationService, authenticationCookieTimeout);

			_readonlyUserName = readonlyUserName ?? throw new ArgumentNullException(nameof(readonlyUserName));
			_readonlyUserPassword = readonlyUserPassword ?? throw new ArgumentNullException(nameof(readonlyUserPassword));
			// The domain may be null; unlike the user name and password, it is not checked.
			_externalReadonlyUserDomain = externalReadonlyUserDomain;
		}

		protected override bool PasswordLogin()
		{
			// Login's result is not inspected, so this method reports success whenever Login
			// returns, and any exception Login throws propagates to the caller.
			_bugstarConnection.Login(_readonlyUserName, _readonlyUserPassword, _externalReadonlyUserDomain);

			return true;
		}
	}
}
