using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using P4API;
using P4API.Exceptions;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.SourceControl.Perforce
{
    /// <summary>
    /// Perforce Label object.  A label is a snapshot of files in the 
    /// repository.
    /// </summary>
    public class Label
    {
        #region Properties
        /// <summary>
        /// Name of the label.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            private set
            {
                m_name = value;
            }
        }
        private string m_name;

        /// <summary>
        /// Owner of the label.
        /// </summary>
        public string Owner
        {
            get
            {
                return m_owner;
            }
            private set
            {
                m_owner = value;
            }
        }
        private string m_owner;

        /// <summary>
        /// Depot view of the label.
        /// </summary>
        public string[] View
        {
            get
            {
                return m_view;
            }
            private set
            {
                m_view = value;
            }
        }
        private string[] m_view;
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from P4API LabelRecord.
        /// </summary>
        /// <param name="labelRecord"></param>
        public Label(P4Form labelRecord)
        {
            this.InitFromRecord(labelRecord);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Returns true iff the Label content matches another labels.  This 
        /// doesn't get triggered off the revision numbers; so renamed labels
        /// will still be matching.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Matches(Label other, P4 p4)
        {
            if (null == other)
                return (false);
            // Views are compared as sets after the length check, so order of view lines does not
            // matter.
            if (this.View.Length != other.View.Length)
                return (false);

            if (this.View.Except(other.View).Any() || 
                other.View.Except(this.View).Any())
            {
                return (false);
            }

            // Use revision range for each member of the label and check revisions match
            foreach (string path in this.View)
            {
                // Each view path is resolved at the revisions tagged by each label.
                String lhsFilespec = String.Format("{0}@{1}", path, this.Name);
                String rhsFilespec = String.Format("{0}@{1}", path, other.Name);
                P4RecordSet rs = p4.Run("diff2", false, "-q", lhsFilespec, rhsFilespec);
                // A failed or missing result counts as a mismatch rather than a match.
                if (null == rs || rs.HasErrors())
                {
                    LORVIVIO.Base.Logging.Log.Log__Error(
                        "Error during Perforce label status determination.");
                    p4.LogP4RecordSetMessages(rs);

                    // A failed command execution means the comparison
                    // hasn't passed.  Don't be gung-ho in your labelling.
                    return (false);
                }

                // Else it has returned some results
                foreach (P4Record r in rs)
                {
                    string sStatus = Util.RecordParser.GetStringField(r, "status");
                    // Only "content" and "types" differences are checked by revision number; any
                    // other status, such as identical, does not fail the match.
                    if (0 == String.Compare(sStatus, "content") ||
                        0 == String.Compare(sStatus, "types"))
                    {
                        // Content or Type change; indicative of revision change
                        int lhsrev = Util.RecordParser.GetIntField(r, "rev");
                        int rhsrev = Util.RecordParser.GetIntField(r, "rev2");
                        if (lhsrev != rhsrev)
                        {
                            return (false);
                        }
                    }
                    else if ((0 == String.Compare(sStatus, "right only")) ||
                                (0 == String.Compare(sStatus, "left only")))
                    {
                        // A file present in only one label always means the labels differ.
                        return (false);
                    }
                }
            }
            return (true);
        }
        #endregion // Public Methods

        #region Static Controller Methods

        public static Label GetLabel(P4 p4, String labelName)
        {
            System.Diagnostics.Debug.Assert(p4.IsValidConnection());
            // Stays null when the server raises P4APIExceptions, which are logged rather than
            // rethrown.
            Label result = null;
            try
            {
                P4Form labelForm = p4.Fetch_Form("label", labelName);
                result = new Label(labelForm);
            }
            catch (P4APIExceptions ex)
            {
                LORVIVIO.Base.Logging.Log.Log__Exception(ex,
                    "Perforce exception while retrieving existing label '{0}'.",
                    labelName);
            }

            return (result);
        }
        /// <summary>
        /// Get the most recent incremental label (e.g. 
        /// 'teams-tools-main-0609') whose content matches the current 
        /// label.  At most maxLabelChecks labels are compared.  This 
        /// returns null if no such label exists.
        /// </summary>
        /// <param name="currentLabelName"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Known issue in Perforce library.")]
        public static Label GetCurrentToolsVersionLabel(P4 p4, String incrementalLabelName, String currentLabelName, int maxLabelChecks = 5)
        {
            System.Diagnostics.Debug.Assert(p4.IsValidConnection());
            Label currentLabel = GetLabel(p4, currentLabelName);

            // Get all incremental labels so we can determine the 
            // last release label.
            P4RecordSet rs = p4.Run("labels", true, "-e", String.Format("{0}*", incrementalLabelName));
            System.Linq.IOrderedEnumerable<P4Record> records = rs.Records.OrderByDescending((P4Record item) =>
            {
                string labelName = item["label"];
                uint majorVersion;
                uint minorVersion;
                Label.GetToolsLabelVersion(labelName, incrementalLabelName, out majorVersion, out minorVersion);
                // Minor is a single digit (0–9) so it fits in the low 4 bits. Example:
                // "prefix12.3" gives 12 << 4 | 3 = 195, above "prefix12" (192) and below
                // "prefix13" (208). Names that fail to parse score 0 and sort last.
                return ((majorVersion << 4) | minorVersion);
            });

            // Iterate over each label; with a maximum number of attempts,  for
            // matching labels.  Return the match to the user.
            foreach (P4Record record in records.Take(maxLabelChecks))
            {
                Label label = GetLabel(p4, record["label"]);
                // Matches returns false when currentLabel is null, so a missing current label
                // means no match.
                if (label.Matches(currentLabel, p4))
                {
                    return (label);
                }
            }

            return (null);
        }

        public static Label Create(P4 p4, String labelName, String templateName)
        {
            System.Diagnostics.Debug.Assert(p4.IsValidConnection());
            Label result = null;
            try
            {
                // The new label takes its settings from the template label and is saved to the
                // server before the object is built.
                P4Form labelForm = p4.Fetch_Form("label", "-t", templateName, labelName);
                p4.Save_Form(labelForm);
                result = new Label(labelForm);
            }
            catch (P4APIExceptions ex)
            {
                LORVIVIO.Base.Logging.Log.Log__Exception(ex,
                    "Perforce exception while creating label '{0}' based on template label '{1}'.",
                    labelName, templateName);
            }

            return (result);
        }

        /// <summary>
        /// Parses the major and minor version following the incremental 
        /// label prefix in a label name.
        /// </summary>
        /// <returns></returns>
        public static bool GetToolsLabelVersion(String labelName, String incrementalLabelName, out uint majorVersion, out uint minorVersion)
        {
            // Outputs are zeroed first so a rejected name still yields 0.0, which the caller's
            // sort relies on.
            majorVersion = 0;
            minorVersion = 0;

            /**
             * Escape square brackets in the label prefix so they are
             * matched literally.
             */
            var regex = new System.Text.RegularExpressions.Regex(String.Format(@"^{0}(?<major>\d+)\.?(?<minor>\d?)$", incrementalLabelName.Replace("[", @"\[").Replace("]", @"\]")));
            var match = regex.Match(labelName);
            if (!match.Success || !match.Groups["major"].Success)
            {
                return false;
            }

            majorVersion = uint.Parse(match.Groups["major"].Value);

            if (match.Groups["minor"].Success && !string.IsNullOrEmpty(match.Groups["minor"].Value))
            {
                minorVersion = uint.Parse(match.Groups["minor"].Value);
            }

            return true;
        }
        #endregion // Static Controller Methods

        #region Private Methods
        /// <summary>
        /// Initialises the properties from a label form.
        /// </summary>
        /// <param name="labelRecord"></param>
        private void InitFromRecord(P4Form labelRecord)
        {
            // Field names here are the capitalised label form keys, unlike the lowercase keys in
            // 'labels' records.
            this.Name = labelRecord["Label"];
            this.Owner = labelRecord["Owner"];
            this.View = labelRecord.ArrayFields["View"];
        }
        #endregion // Private Methods
    } // Label
}
