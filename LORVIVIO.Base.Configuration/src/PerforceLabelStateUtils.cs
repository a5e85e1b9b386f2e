/*
 * Compares a configured tools version (major, minor) with the version parsed from the current
 * tools label in Perforce. The result is Behind, Ahead or Labelled, or Unknown when no version can
 * be read.
 */
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Base.Configuration
{
    public static class PerforceLabelStateUtils
    {

        public static PerforceLabelState GetQuickLabelStatus(P4 p4, uint configMajorVersion, uint configMinorVersion, string incrementalLabelName,
            string currentLabelName)
        {
            // Stays Unknown when no label is found or its name yields no version.
            PerforceLabelState status = PerforceLabelState.Unknown;

            LORVIVIO.SourceControl.Perforce.Label label = LORVIVIO.SourceControl.Perforce.Label.GetCurrentToolsVersionLabel(p4, incrementalLabelName, currentLabelName, 5);
            if (label != null)
            {
                uint major;
                uint minor;
                if (LORVIVIO.SourceControl.Perforce.Label.GetToolsLabelVersion(label.Name, incrementalLabelName, out major, out minor))
                {
                    // Major is compared first, and minor counts only when the majors are equal.
                    // For example, config 3.2 against label 3.5 gives Behind, 4.0 against 3.9
                    // gives Ahead, and 3.5 against 3.5 gives Labelled.
                    if (configMajorVersion == major)
                    {
                        if (configMinorVersion < minor)
                        {
                            status = PerforceLabelState.Behind;
                        }
                        else if (configMinorVersion > minor)
                        {
                            status = PerforceLabelState.Ahead;
                        }
                        else
                        {
                            status = PerforceLabelState.Labelled;
                        }
                    }
                    else if (configMajorVersion < major)
                    {
                        status = PerforceLabelState.Behind;
                    }
                    else
                    {
                        status = PerforceLabelState.Ahead;
                    }
                }
            }

            return (status);
        }
    }

} // LORVIVIO.Base.Configuration namespace
