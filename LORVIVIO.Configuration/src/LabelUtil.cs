using System;
using System.Linq;
using System.Reflection;
using LORVIVIO.Configuration.Attributes;
using LORVIVIO.Base;

namespace LORVIVIO.Configuration
{
    public static class LabelUtil
    {
        /// <summary>
        /// A utility function that returns a Label type based on a label name string.
        /// </summary>
        /// <param name="label">Label name.</param>
        public static Label LabelFromConfigurationString(String label)
        {
            foreach (Label l in Enum.GetValues(typeof(Label)))
            {
                FieldInfo fi = typeof(Label).GetField(l.ToString());
                ConfigurationConstantAttribute[] attributes =
                    (fi.GetCustomAttributes(typeof(ConfigurationConstantAttribute), false) as
                        ConfigurationConstantAttribute[]);

                // Enum members without ConfigurationConstantAttribute can never match.
                if (attributes.Length == 0)
                    continue;

                String c = (attributes.Length > 0 ? attributes[0].Name : String.Empty);
                // The comparison is ordinal-culture and case-sensitive. With no match the result
                // is Label.None, also for a null label.
                if (0 == String.Compare(c, label))
                    return (l);
            }
            return (Label.None);
        }


        /// <summary>
        /// Generate a label name from a label type, project and environment.
        /// </summary>
        /// <param name="labelType"></param>
        /// <param name="project"></param>
        /// <param name="env"></param>
        public static string GenerateLabel(Label labelType, IProject project, IEnvironment env)
        {
            // The result is upper-cased after substitution. A label type missing from
            // project.Labels fails in the indexer.
            return env.Subst(project.Labels[labelType]).ToUpper();
        }

        /// <summary>
        /// Generate a workspace name from a label type, project and environment.
        /// </summary>
        /// <param name="labelType"></param>
        /// <param name="project"></param>
        /// <param name="env"></param>
        public static string GenerateWorkspace(Label labelType, IProject project, IEnvironment env)
        {
            string labelName = GenerateLabel(labelType, project, env);
            // The workspace is the upper-cased label with "_CLIENT" appended, before any prefix.
            return (labelName + "_CLIENT");
        }

        /// <summary>
        /// Create a basic environment for a label - for string substition use only.
        /// </summary>
        /// <param name="branch">Branch imported into the environment</param>
        /// <param name="majorVersion">Build Major Version</param>
        /// <param name="minorVersion">Build Minor Version</param>
        /// <returns>Environment for label</returns>
        public static IEnvironment CreateLabelEnvironment(ICanImportEnvironment branch, int majorVersion, int minorVersion)
        {
            // The environment is built without config, so only the branch and version variables
            // are there for substitution.
            IEnvironment environment = ConfigFactory.CreateEnvironment(null);
            branch.Import(environment);
            environment.Add("major_version", majorVersion.ToString());
            environment.Add("minor_version", minorVersion.ToString());
            return (environment);
        }

        /// <summary>
        /// Return label name (expanded) using major/minor version and specific branch.
        /// </summary>
        /// <param name="majorVersion">Build Major Version</param>
        /// <param name="minorVersion">Build Minor Version</param>
        /// <param name="prefix">Optional label prefix</param>
        /// <returns>Expanded label name</returns>
        public static String GetLabelName(Label type, int majorVersion, int minorVersion,
                                          ICanImportEnvironment branch, IProject project,
                                          String prefix = null)
        {
            IEnvironment environment = CreateLabelEnvironment(branch, majorVersion, minorVersion);
            String labelName = GenerateLabel(type, project, environment);
            labelName = ApplyLabelPrefix(labelName, prefix);
            return (labelName);
        }

        /// <summary>
        /// Return workspace name (expanded) using major/minor version and specific branch.
        /// </summary>
        /// <param name="majorVersion">Build Major Version</param>
        /// <param name="minorVersion">Build Minor Version</param>
        /// <param name="prefix">Optional workspace prefix</param>
        public static String GetWorkspaceName(Label type, int majorVersion, int minorVersion,
                                              ICanImportEnvironment branch, IProject project,
                                              String prefix = null)
        {
            IEnvironment environment = CreateLabelEnvironment(branch, majorVersion, minorVersion);
            String workspaceName = GenerateWorkspace(type, project, environment);
            workspaceName = ApplyLabelPrefix(workspaceName, prefix);
            return (workspaceName);
        }

        /// <summary>
        /// Utility function to apply a label prefix in a generic way.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="prefix"></param>
        private static String ApplyLabelPrefix(String label, String prefix)
        {
            if (!String.IsNullOrEmpty(prefix))
            {
                // The prefix is wrapped in brackets and put ahead of the name: prefix "HF" and
                // label "X_1" give "[HF]X_1". A null or empty prefix leaves the name unchanged.
                label = String.Format("[{0}]{1}", prefix, label);
            }
            return (label);
        }
    }
}
