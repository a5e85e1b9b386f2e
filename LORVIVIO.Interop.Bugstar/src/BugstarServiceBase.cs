using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
	/// <summary>
	/// Represents a common base for all classes that can service requests against the bugstar api to convert them to and from their domain object
	/// counterparts.
	/// </summary>
	public abstract class BugstarServiceBase : IBugstarService
	{
		/// <summary>
		/// The bugstar connection that this service is operating against.
		/// </summary>
		private readonly BugstarConnection _bugstarConnection;

		/// <summary>
		/// The id of the project the bugstar connection is working with
		/// </summary>
		private readonly uint _projectId;

		/// <summary>
		/// When overridden in a derived class this method is required to be able to service a password login request. This is
		/// required as the action to perform a password login is different for the user service and tracking service.
		/// </summary>
		/// <param name="connection">
		/// The connection that we want to log in against.
		/// </param>
		protected abstract bool PasswordLogin(BugstarConnection connection);

		/// <summary>
		/// Initializes a new instance of the <see cref="BugstarServiceBase"/> class.
		/// </summary>
		/// <param name="log">
		/// The log to use to log any messages from this service.
		/// </param>
		/// <param name="restService">
		/// The URL that will be used to signing in, and getting information from Bugstar.
		/// </param>
		/// <param name="attachmentService">
		/// The URL that will be used for getting attachments from Bugstar.
		/// </param>
		/// <param name="authenticationService">
		/// The URL that will be used for signing in to Bugstar.
		/// </param>
		/// <param name="projectId">
		/// The id of the project that the bugstar connection will be working with.
		/// </param>
		/// <param name="authenticationCookieTimeout">
		/// The amount of time (in seconds) that the authentication cookie given to us by bugstar can be used before we need to fetch a new one. If left at 0 this will
		/// cause us to attempt to login anew before each call made to bugstar.
		/// </param>
		protected BugstarServiceBase(ILog log, Uri restService, Uri attachmentService, Uri authenticationService, uint projectId, int authenticationCookieTimeout)
		{
			if (log == null)
			{
				throw new ArgumentNullException(nameof(log));
			}
			if (restService == null)
			{
				throw new ArgumentNullException(nameof(restService));
			}
			if (attachmentService == null)
			{
				throw new ArgumentNullException(nameof(attachmentService));
			}
			if (authenticationService == null)
			{
				throw new ArgumentNullException(nameof(authenticationService));
			}

			// An authenticationCookieTimeout of 0 makes each call validate the connection again
			// and so attempt a new login first, as the parameter documentation states.
			_bugstarConnection = new BugstarConnection(restService, attachmentService, authenticationService, authenticationCookieTimeout);
			_projectId = projectId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BugstarServiceBase"/> class.
		/// </summary>
		/// <param name="existingBugstarConnection">
		/// An existing bugstar connection that this service instance will use to communicate with the bugstar api
		/// </param>
		/// <param name="projectId">
		/// The id of the project that the bugstar connection will be working with.
		/// </param>
		protected BugstarServiceBase(BugstarConnection existingBugstarConnection, uint projectId)
		{
			// This constructor does not check its connection for null. A null value is stored as
			// is and only fails on the first member that uses it.
			_bugstarConnection = existingBugstarConnection;
			_projectId = projectId;
		}

		/// <summary>
		/// Gets the id of the project that is being communicated with by this service instance.
		/// </summary>
		public uint ProjectId
		{
			get
			{
				return _projectId;
			}
		}

		/// <summary>
		/// Gets all of the projects that are available in bugstar.
		/// </summary>
		/// <returns>
		/// A collection of project objects filled with the available bugstar projects.
		/// </returns>
		public IEnumerable<Project> GetAvailableProjects()
		{
			this.ValidateBugstarConnection();
			return Project.GetProjects(_bugstarConnection);
		}

		/// <summary>
		/// Gets the active project on the bugstar.
		/// </summary>
		/// <returns>
		/// A project object filled with the active project that is defined in bugstar.
		/// </returns>
		public Project GetActiveProject()
		{
			// This goes through GetProjectById, so the connection is validated there and no extra
			// validation is needed here.
			return this.GetProjectById(_projectId);
		}

		/// <summary>
		/// Gets the active project on the bugstar.
		/// </summary>
		/// <returns>
		/// A project object filled with the active project that is defined in bugstar.
		/// </returns>
		public async Task<Project> GetActiveProjectAsync()
		{
			return await GetProjectByIdAsync(_projectId).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets the project that is defined by the given id from bugstar.
		/// </summary>
		/// <param name="id">
		/// The id of the bugstar project to retrieve.
		/// </param>
		/// <returns>
		/// A project filled with all the information about the project with the given id available in bugstar.
		/// </returns>
		public Project GetProjectById(uint id)
		{
			this.ValidateBugstarConnection();

			return Project.GetProjectById(_bugstarConnection, id);
		}

		/// <summary>
		/// Gets the project that is defined by the given id from bugstar.
		/// </summary>
		/// <param name="id">
		/// The id of the bugstar project to retrieve.
		/// </param>
		/// <returns>
		/// A project filled with all the information about the project with the given id available in bugstar.
		/// </returns>
		public async Task<Project> GetProjectByIdAsync(uint id)
		{
			this.ValidateBugstarConnection();
			return await Project.GetProjectByIdAsync(_bugstarConnection, id).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets the bug that is defined by the given id from bugstar.
		/// </summary>
		/// <param name="id">
		/// The id of the bug to retrieve.
		/// </param>
		/// <param name="projectCache">
		/// An optional dictionary store of projects to look in, to attempt to locate the bug's related project.
		/// </param>
		/// <returns>
		/// A bug filled with all of the information about the bug with the given id that is available in bugstar.
		/// </returns>
		/// <remarks>
		/// Optionally a project cache - to attempt to locate bug related projects within - can be passed in. This
		/// cache will be populated with any new projects that are looked up, for the first time, during the bug lookup.
		/// </remarks>
		public Bug GetBugById(uint id, Dictionary<uint, Project> projectCache = null)
		{
			this.ValidateBugstarConnection();

			BugstarQueryBuilder qb = new BugstarQueryBuilder(_bugstarConnection.RESTService);
			// The relative path is "Bugs/" followed by the id, so bug 1234 is requested at
			// Bugs/1234 under the REST service address.
			qb.RelativeQuery = string.Format("{0}/{1}", "Bugs", id);
			BugstarQuery query = qb.ToQuery();
			XDocument xmlBugDocument = this._bugstarConnection.RunQueryWithXmlResult(query);

			// We have to do double the work here: extract the project ID from the document.
			XElement projectIdElement = xmlBugDocument.Descendants("projectId").FirstOrDefault();
			// The project id is read from the first projectId element anywhere in the returned
			// document. If there is none, projectIdElement is null and reading Value throws a
			// NullReferenceException. Text that is not a whole number from 0 to 4294967295 makes
			// UInt32.Parse throw a FormatException or OverflowException.
			UInt32 projectId = UInt32.Parse(projectIdElement.Value);

			Project project;
			// With a cache, each project id is fetched from the service at most once per cache.
			// For example, three bugs that all belong to project 7 cost one project lookup between
			// them. Without a cache, every bug lookup fetches its project again.
			if (null != projectCache)
			{
				if (!projectCache.TryGetValue(projectId, out project))
				{
					project = this.GetProjectById(projectId);
					// Add is only reached after TryGetValue has missed, so it does not throw for a
					// duplicate key. The same dictionary shared across threads without a lock is
					// another matter.
					projectCache.Add(projectId, project);
				}
			}
			else
			{
				project = this.GetProjectById(projectId);
			}

			return new Bug(project, xmlBugDocument);
		}

		/// <summary>
		/// Gets the bug that is defined by the given id from bugstar.
		/// </summary>
		/// <param name="id">
		/// The id of the bug to retrieve.
		/// </param>
		/// <param name="projectCache">
		/// An optional dictionary store of projects to look in, to attempt to locate the bug's related project.
		/// </param>
		/// <returns>
		/// A bug filled with all of the information about the bug with the given id that is available in bugstar.
		/// </returns>
		/// <remarks>
		/// Optionally a project cache - to attempt to locate bug related projects within - can be passed in. This
		/// cache will be populated with any new projects that are looked up, for the first time, during the bug lookup.
		/// </remarks>
		public async Task<Bug> GetBugByIdAsync(uint id, Dictionary<uint, Project> projectCache = null)
		{
			this.ValidateBugstarConnection();

			BugstarQueryBuilder qb = new BugstarQueryBuilder(_bugstarConnection.RESTService);
			qb.RelativeQuery = string.Format("{0}/{1}", "Bugs", id);
			BugstarQuery query = qb.ToQuery();
			XDocument xmlBugDocument = await this._bugstarConnection.RunQueryWithXmlResultAsync(query);

			// We have to do double the work here: extract the project ID from the document.
			XElement projectIdElement = xmlBugDocument.Descendants("projectId").FirstOrDefault();
			// The project id is read here in the same way as in GetBugById, with the same
			// exceptions on a missing or malformed value.
			UInt32 projectId = UInt32.Parse(projectIdElement.Value);

			Project project;
			if (null != projectCache)
			{
				if (!projectCache.TryGetValue(projectId, out project))
				{
					project = await this.GetProjectByIdAsync(projectId);
					// The awaits in this method do not use ConfigureAwait(false), unlike the other
					// async members. The cache write therefore runs on the caller's context after
					// the awaited project lookup returns.
					projectCache.Add(projectId, project);
				}
			}
			else
			{
				project = await this.GetProjectByIdAsync(projectId);
			}

			return new Bug(project, xmlBugDocument);
		}

		/// <summary>
		/// Performs the given bug action for a bug defined by the bugId parameter 
		/// </summary>
		/// <param name="project">
		/// The project object that the bug action is taking place with.
		/// </param>
		/// <param name="bugId">
		/// The id of the bug that we want to perform the action on.
		/// </param>
		/// <param name="action">
		/// The action that we want to perform.
		/// </param>
		/// <returns>
		/// A boolean indicating whether or not the bug action was successfully performed.
		/// </returns>
		public bool PerformBugAction(Project project, uint bugId, BugAction action)
		{
			this.ValidateBugstarConnection();
			return BugstarHelper.PerformBugAction(_bugstarConnection, project, bugId, action);
		}

		/// <summary>
		/// Adds the given amount of time to a particular bug in bugstar.
		/// </summary>
		/// <param name="project">
		/// The project object that the bug action is taking place with.
		/// </param>
		/// <param name="bugId">
		/// The id of the bug that we want to perform the action on.
		/// </param>
		/// <param name="timeInMinutes">
		/// The amount of time, in minutes, that we want to add against the bug.
		/// </param>
		/// <param name="timeType">
		/// The type of work that was done.
		/// </param>
		/// <param name="comment">
		/// An optional comment that goes with the time added.
		/// </param>
		public void AddTimeToBug(Project project, uint bugId, uint timeInMinutes, TimeType timeType, string comment)
		{
			// The connection is validated first, as in the other members, so a connection that is
			// not logged in logs in here. A null project, or a project whose CurrentUser is null,
			// throws a NullReferenceException before the time entry request is sent.
			this.ValidateBugstarConnection();
			BugstarHelper.AddTime(_bugstarConnection, project, bugId, timeInMinutes, timeType, comment, project.CurrentUser.Id);
		}

		/// <summary>
		/// Validates the underlying bugstar connection to ensure it is in a state where it is ready to perform
		/// operations against a bugstar service.
		/// </summary>
		private void ValidateBugstarConnection()
		{
			// A still-valid connection returns here without signing in, so a login only happens
			// once the session is reported as no longer valid.
			if (_bugstarConnection.IsValidConnection())
			{
				return;
			}

			// Whatever PasswordLogin throws is wrapped in a BugstarException carrying the original
			// as its inner exception, so callers only have to catch one exception type for a
			// failed sign-in. The bool that PasswordLogin returns is not checked here.
			try
			{
				this.PasswordLogin(_bugstarConnection);
			}
			catch (Exception ex)
			{
				throw new BugstarException("Bugstar login failed.", ex);
			}
		}
	}
} // LORVIVIO.Interop.Bugstar namespace
