using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Implementation
{
	internal class ApplicationCollection : IApplicationCollection
	{
		#region Constants
		private const String sApplicationXmlElementName = "Application";
		#endregion // Constants

		#region Private Members
		/// <summary>
		/// The backing collection for the class which maps the application name onto
		/// its object instance.
		/// </summary>
		private readonly IReadOnlyDictionary<String, IApplication> _applications;
		#endregion // Private Members

		#region Constructor
		public ApplicationCollection(ILog log, IProject project)
		{
			// Application definitions are read from the "Applications" folder under the project's
			// tools config directory.
			String applicationsConfigDirectory = Path.Combine(project.Config.ToolsConfigDirectory, "Applications");

			using (new ProfileContext(log, "Creating application objects."))
			{
				IDictionary<String, IApplication> applications = ParseApplicationFiles(log, applicationsConfigDirectory, project.Environment);
				this._applications = new ReadOnlyDictionary<String, IApplication>(applications);
			}
		}
		#endregion // Constructor

		#region IApplicationCollection Properties
		/// <summary>
		/// Gets an application instance given its name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public IApplication this[String name]
		{
			// Throws KeyNotFoundException for unknown names; use TryGetApplication when absence is
			// expected.
			get { return (this._applications[name]); }
		}
		#endregion // IApplicationcollection Properties

		#region IApplicationCollection Methods
		/// <summary>
		/// Gets an application instance given its name.
		/// </summary>
		public IApplication this[SolvitraApplication id]
		{
			// Looks up by the id's string form, so it must match the meta file name exactly, since
			// keys compare case-sensitively.
			get { return (this[id.ToString()]); }
		}

		/// <summary>
		/// Determines whether an application with a given name is contained in this collection.
		/// </summary>
		public Boolean ContainsApplication(String name)
		{
			return (this._applications.ContainsKey(name));
		}

		/// <summary>
		/// Determines whether an application with a given name is contained in this collection.
		/// </summary>
		public Boolean ContainsApplication(SolvitraApplication id)
		{
			return (this.ContainsApplication(id.ToString()));
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A System.Collections.Generic.IEnumerator&lt;IApplication&gt; to use to iterate through
		/// the collection.</returns>
		public IEnumerator<IApplication> GetEnumerator()
		{
			return _applications.Values.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A System.Collections.IEnumerator object that can be used to iterate through
		/// the collection.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (GetEnumerator());
		}

		/// <summary>
		/// Attempts to retrieve an application with a given name from this collection.
		/// </summary>
		public Boolean TryGetApplication(String name, out IApplication application)
		{
			return (this._applications.TryGetValue(name, out application));
		}

		/// <summary>
		/// Attempts to retrieve an application with a givem name from this collection.
		/// </summary>
		public Boolean TryGetApplication(SolvitraApplication id, out IApplication application)
		{
			return (this.TryGetApplication(id.ToString(), out application));
		}

		/// <summary>
		/// Retrieves an app that can handle the file passed in. Exe should be able to excute the command for the file extension.
		/// </summary>
		public IApplication GetApplicationToExcuteCommand(String extension, String command)
		{
			// If several applications handle the extension and command, the result depends on
			// dictionary enumeration order, which is not defined.
			return this._applications.Values.FirstOrDefault(a =>
				a.FileExtensions
				.Where(fe => fe.Handler != null)
				.Any(fe => fe.Extension.Equals(extension, StringComparison.CurrentCultureIgnoreCase)
				&& fe.Handler.Commands.Any(c => c.Command.Equals(command, StringComparison.CurrentCultureIgnoreCase))));
		}

		/// <summary>
		/// Retrieves an app that can open the file passed in. Exe should be registered as a file handler for the file extension.
		/// </summary>
		public IApplication GetApplicationToOpenExtension(String extension)
		{
			return GetApplicationToExcuteCommand(extension, "Open");
		}
		#endregion // IApplicationCollection Methods

		#region Private Methods
		/// <summary>
		/// Parses the application xml files in the applications directory for the
		/// specified project and creates a mapping of application names onto application
		/// objects.
		/// </summary>
		/// <param name="log">Log object.</param>
		/// <param name="applicationsConfigDirectory">Directory holding the application xml files.</param>
		/// <returns>IDictionary object that maps application names to application objects.</returns>
		private IDictionary<String, IApplication> ParseApplicationFiles(ILog log, String applicationsConfigDirectory, IEnvironment environment)
		{
			IDictionary<String, IApplication> applications = new Dictionary<String, IApplication>();

			// Get all the application xml element from the directory.
			try
			{
				IEnumerable<String> filenames = Directory.EnumerateFiles(applicationsConfigDirectory, "*.meta");
				List<string> overrideFiles = Directory.EnumerateFiles(applicationsConfigDirectory, "*.meta.override").ToList();
				// Added before any file is parsed so that executable and handler paths expanded in
				// the Application constructor can use PackageInstallPath.
				AddPackageInstallDirectorToEnvironmentIfItExists(environment);

				foreach (String file in filenames)
				{
					try
					{
						// The key is the file name stem, e.g. Foo.meta gives Foo, not the Name
						// element inside the file.
						String appName = Path.GetFileNameWithoutExtension(file);
						string fileName = Path.GetFileName(file);
						// For Foo.meta.override, GetFileNameWithoutExtension gives Foo.meta, which
						// is compared with Foo.meta, ignoring case.
						var overrideFile = overrideFiles.FirstOrDefault(a => Path.GetFileNameWithoutExtension(a)?.Equals(fileName, StringComparison.OrdinalIgnoreCase) ?? false);
						IApplication app = ParseApplicationFile(file, environment, overrideFile);
						applications.Add(appName, app);
					}
					catch (Exception ex)
					{
						// A bad file is logged and skipped so other applications still load. Only
						// failures around enumerating the directory itself become a
						// ConfigurationException.
						log.ToolExceptionAsWarning(ex, "Failed to parse application meta file.");
					}
				}
			}
			catch (Exception ex)
			{
				throw new ConfigurationException("Failed to load application data.", ex)
				{
					Filename = applicationsConfigDirectory
				};
			}

			return applications;
		}

		/// <summary>
		/// In this method we try to find a package install path
		/// We add this path to the global environmeht so that other resources can access this path.
		/// </summary>
		/// <param name="environment">Project Environment</param>
		private void AddPackageInstallDirectorToEnvironmentIfItExists(IEnvironment environment)
		{
			// Environment variable ChocolateyInstall provides the path of the chocolatey package install directory.
			// If the tool is installed using a chocolatey package, this will be available on a users machine.
			string packageInstallPath = System.Environment.GetEnvironmentVariable("ChocolateyInstall");
			if (!string.IsNullOrEmpty(packageInstallPath) && (Directory.Exists(packageInstallPath)))
			{
				environment.Add("PackageInstallPath", packageInstallPath);
			}
		}

		/// <summary>
		/// Parses an application xml file at a given filepath.
		/// </summary>
		/// <param name="filepath">Filepath to xml file to parse.</param>
		/// <param name="overrideFilePath">Optional: The filepath of an override meta file. Use this to override settings for a tool from a package manager.</param>
		/// <returns>Instance of a IApplication.</returns>
		private IApplication ParseApplicationFile(String filepath, IEnvironment environment, string overrideFilePath = null)
		{
			XDocument applicationsXmlDoc = XDocument.Load(filepath);
			XElement applicationElem = applicationsXmlDoc.Element(sApplicationXmlElementName);
			// The merge must happen before Application is built, since the constructor reads all
			// values once.
			MergeAppConfigWithOverrideConfig(overrideFilePath, applicationElem);

			return (new Application(applicationElem, environment));
		}

		/// <summary>
		/// Merges the app config file with an override file if it exists. If a setting is found in the override app file, it
		/// replaces it in the app config file. If it does not it leaves it as is.
		/// </summary>
		/// <param name="overrideFilePath">The filepath of an override meta file. Use this to override settings for a tool from a package manager.</param>
		/// <param name="applicationElem">the original app config xml document</param>
		private void MergeAppConfigWithOverrideConfig(string overrideFilePath, XElement applicationElem)
		{
			bool overrideFileExists = !string.IsNullOrEmpty(overrideFilePath) && System.IO.File.Exists(overrideFilePath);
			if (overrideFileExists)
			{
				XDocument overridesXmlDoc = XDocument.Load(overrideFilePath);
				XElement overridesElem = overridesXmlDoc.Element(sApplicationXmlElementName);
				if (overridesElem != null)
				{
					IEnumerable<XElement> overiddenSettings = overridesElem.Elements();
					foreach (var overrideElm in overiddenSettings)
					{
						// Only settings already present in the base file are replaced, and only
						// the first element with that name. Override elements with no counterpart
						// are ignored.
						XElement applicationSettingElem = applicationElem?.Element(overrideElm.Name);
						applicationSettingElem?.ReplaceWith(overrideElm);
					}
				}
			}
		}
		#endregion // Private Methods
	} // LORVIVIO.Configuration.Implementation.ApplicationCollection
} // LORVIVIO.Configuration.Implementation
