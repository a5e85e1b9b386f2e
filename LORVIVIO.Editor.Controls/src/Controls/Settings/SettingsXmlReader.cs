using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LORVIVIO.Editor.Controls.Settings.Serialisation;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Reads a settings xml file and populates a specific settings store with the information
    /// that it has managed to deserialize. Uses an XML schema to validate the settings file.
    /// </summary>
    internal class SettingsXmlReader
    {
        #region Static Properties

        /// <summary>
        /// Private field that contains the URI of the schema that is used to validate each settings
        /// file.
        /// </summary>
        private static readonly Uri SchemaUri =
            new Uri(
                @"/LORVIVIO.Editor.Controls;Component/Settings/Serialisation/SettingsSchema.xsd",
                UriKind.Relative);

        #endregion

        #region Fields

        /// <summary>
        /// Private field containing the reader settings used to validate each settings file.
        /// </summary>
        private readonly XmlReaderSettings _readerSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsXmlReader"/> class.
        /// </summary>
        public SettingsXmlReader()
        {
            // A null resolver stops the reader from fetching any external resource while
            // validating against the schema.
            _readerSettings =
                new XmlReaderSettings { XmlResolver = null, ValidationType = ValidationType.Schema };

            // If the embedded schema is not found, an empty resource info stands in and its Stream
            // is null.
            StreamResourceInfo resource = (Application.GetResourceStream(SchemaUri) ?? new StreamResourceInfo());
            XmlSchema schema = XmlSchema.Read(XmlReader.Create(resource.Stream), null);
            // The stream is closed by hand because neither XmlSchema.Read nor the XmlReader
            // created here takes ownership of it.
            if (resource.Stream != null)
            {
                resource.Stream.Close();
            }
            // Every reader built from these settings validates against this one schema.
            _readerSettings.Schemas.Add(schema);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reads the specified file and populates the specified settings store.
        /// </summary>
        /// <param name="store">
        /// The settings store that is to be populated.
        /// </param>
        /// <param name="path">
        /// The path to the settings file that is to be worked with.
        /// </param>
        public void Read(SettingsStoreImpl store, string path)
        {
            // The stream is opened here and disposed after reading, so the other Read overload
            // never owns the reader it is given.
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    this.Read(store, reader, path);
                }
            }
            catch (Exception ex)
            {
                Exception caught = SettingsXmlReader.IsCatchableException(ex);
                if (caught == null)
                {
                    throw;
                }
                else
                {
                    store.AddException(caught);
                }
            }
        }

        /// <summary>
        /// Reads the specified file and populates the specified settings store.
        /// </summary>
        /// <param name="store">
        /// The settings store that is to be populated.
        /// </param>
        /// <param name="reader">
        /// The stream reader that refers to the xml settings file.
        /// </param>
        /// <param name="path">
        /// The path to the settings file that is being read.
        /// </param>
        public void Read(SettingsStoreImpl store, StreamReader reader, string path)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(reader, this._readerSettings))
                {
                    // The type-only constructor is used so that the framework caches the generated
                    // serializer assembly instead of building a new one on each call.
                    XmlSerializer serializer = new XmlSerializer(typeof(XmlSettings));
                    XmlSettings settings = (XmlSettings)serializer.Deserialize(xmlReader);
                    // Groups that fail to convert are recorded one by one inside ProcessGroups, so
                    // one bad group does not drop the others.
                    SettingsXmlReader.ProcessGroups(store, settings.Groups);
                }
            }
            catch (Exception ex)
            {
                // Only XML, schema, missing-file and access errors, or those wrapped in
                // InvalidOperationException, are recorded; anything else is rethrown with its
                // stack intact.
                Exception caught = SettingsXmlReader.IsCatchableException(ex);
                if (caught == null)
                {
                    throw;
                }
                else
                {
                    // A failed load leaves the store empty but usable; callers see the failure
                    // through Exceptions.
                    store.AddException(caught);
                }
            }
        }

        /// <summary>
        /// Creates a <see cref="XmlSchemaValidationException" /> from the given object.
        /// </summary>
        /// <param name="obj">
        /// The object that caused the schema validation issue.
        /// </param>
        /// <param name="ex">
        /// The exception that was thrown in trying to convert this settings object to a usable form.
        /// </param>
        /// <returns>
        /// A new exception representing the schema validation issue that occured.
        /// </returns>
        private static XmlSchemaValidationException CreateSchemaValidationException(object obj, Exception ex)
        {
            // The message relies on the object's ToString, which for serialised types is usually
            // just the type name.
            string objString = obj.ToString();
            return new XmlSchemaValidationException("The object doesn't conform to the schema: " + objString, ex);
        }

        /// <summary>
        /// Determines whether the specified exception can be caught by the code in this class. If so
        /// the method returns the input exception; otherwise the method returns null.
        /// </summary>
        /// <param name="ex">
        /// The exception to check if the code can catch and handle the exception.
        /// </param>
        /// <returns>
        /// The input exception if it can be caught; otherwise null;
        /// </returns>
        private static Exception IsCatchableException(Exception ex)
        {
            // XmlSerializer wraps read errors in InvalidOperationException, so the loop goes down
            // through inner exceptions until it finds a known type or runs out.
            do
            {
                Type exType = ex.GetType();

                // IsAssignableFrom is tested from the thrown type, so this matches the exact type
                // or one of its base types, not derived types.
                if (exType.IsAssignableFrom(typeof(XmlException)) ||
                    exType.IsAssignableFrom(typeof(XmlSchemaValidationException)) ||
                    exType.IsAssignableFrom(typeof(FileNotFoundException)) ||
                    exType.IsAssignableFrom(typeof(DirectoryNotFoundException)) ||
                    exType.IsAssignableFrom(typeof(UnauthorizedAccessException)))
                {
                    return ex;
                }
                else if (exType.IsAssignableFrom(typeof(InvalidOperationException)))
                {
                    // A null inner exception ends the loop and the original exception is treated
                    // as not catchable.
                    ex = ex.InnerException;
                }
                else
                {
                    break;
                }
            }
            while (ex != null);
            return null;
        }

        /// <summary>
        /// Processes the specified xml settings groups and adds the resulting groups to the
        /// specified settings store.
        /// </summary>
        /// <param name="store">
        /// The settings store that is to be populated.
        /// </param>
        /// <param name="xmlGroups">
        /// The xml versions of the settings groups.
        /// </param>
        private static void ProcessGroups(
            SettingsStoreImpl store, IReadOnlyList<XmlSettingsGroup> xmlGroups)
        {
            // A file with no group elements adds nothing and records no error.
            if (xmlGroups == null)
            {
                return;
            }

            List<SettingsStoreGroup> groups = new List<SettingsStoreGroup>(xmlGroups.Count);
            for (int i = 0; i < xmlGroups.Count; i++)
            {
                XmlSettingsGroup xmlGroup = xmlGroups[i];
                try
                {
                    SettingsStoreGroup group = SettingsXmlReader.ProcessGroup(xmlGroup);
                    groups.Add(group);
                }
                catch (Exception ex)
                {
                    Exception caught = SettingsXmlReader.IsCatchableException(ex);
                    if (caught == null)
                    {
                        throw;
                    }
                    else
                    {
                        store.AddException(caught);
                    }
                }
            }
            // Groups are added only after all have been tried, so a bad group is skipped and the
            // rest still load.
            store.AddGroups(groups);
        }

        /// <summary>
        /// Processes the specified xml settings group and converts it to a usable
        /// settings group.
        /// </summary>
        /// <param name="xmlGroup">
        /// The xml version of the settings group.
        /// </param>
        /// <returns>
        /// A usable settings group that represents the specified xml group.
        /// </returns>
        private static SettingsStoreGroup ProcessGroup(XmlSettingsGroup xmlGroup)
        {
            SettingsStoreGroup group = null;
            try
            {
                // The settings are converted before the id is checked, so a null settings array
                // fails even when the id is valid.
                ICollection<GroupSetting> settings = SettingsXmlReader.ProccessSettings(xmlGroup.GroupSettings);
                Guid id;
                if (Guid.TryParse(xmlGroup.Id, out id))
                {
                    group = new SettingsStoreGroup(id);
                    foreach (GroupSetting setting in settings)
                    {
                        group.GroupSettings.Add(setting);
                    }
                }
                else
                {
                    // An id that is not a GUID is reported as a schema error, the same as a
                    // structural fault.
                    throw SettingsXmlReader.CreateSchemaValidationException(xmlGroup, null);
                }
            }
            catch (Exception ex)
            {
                if (SettingsXmlReader.IsCatchableException(ex) == null)
                {
                    throw;
                }
                else
                {
                    // A caught error is re-wrapped as a schema error naming the group, with the
                    // original kept as the inner exception.
                    throw SettingsXmlReader.CreateSchemaValidationException(xmlGroup, ex);
                }
            }
            return group;
        }

        /// <summary>
        /// Processes the specified list of xml defined settings objects and converts them into
        /// a collection of usable settings.
        /// </summary>
        /// <param name="groupSettings">
        /// The collection of xml settings fromm a xml settings group.
        /// </param>
        /// <returns>
        /// A list of usable settings this specified list of xml settings represent.
        /// </returns>
        private static ICollection<GroupSetting> ProccessSettings(XmlGroupSetting[] groupSettings)
        {
            Collection<GroupSetting> settings = new Collection<GroupSetting>();
            // A null array throws NullReferenceException, which is not catchable here and so stops
            // the whole read.
            foreach (XmlGroupSetting setting in groupSettings)
            {
                settings.Add(new GroupSetting(setting.Name, setting.Value));
            }
            return settings;
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Settings.SettingsXmlReader {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
