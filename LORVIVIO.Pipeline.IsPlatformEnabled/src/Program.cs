/*
 * Reports through the exit code whether branch targets are enabled for the platform names given on
 * the command line. Each trailing argument is compared, case-insensitively, with the platform of
 * every target in the branch, and all matching targets' enabled flags are combined with AND.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using XDocument = System.Xml.Linq.XDocument;
using XElement = System.Xml.Linq.XElement;
using XName = System.Xml.Linq.XName;
using XAttribute = System.Xml.Linq.XAttribute;
using XText = System.Xml.Linq.XText;
using XComment = System.Xml.Linq.XComment;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.IsPlatformEnabled
{
    class Program
    {
        static int Main(string[] args)
        {
            LogFactory.Initialize(null, true);
            IUniversalLog log = LogFactory.ApplicationLog;
            LogFactory.CreateApplicationConsoleLogTarget();

            CommandOptions options = new CommandOptions(args, new LORVIVIO.Base.OS.LongOption[0]);
            // With no platform names there is nothing to check, so the run fails rather than
            // succeeding by default.
            if (0 == options.TrailingArguments.Count())
            {
                log.Error("No platforms specified.  Aborting.");
                return (Pipeline.Core.Constants.Exit_Failure);
            }

            // Starts true, so a name that matches no target leaves the result enabled. Example:
            // "x" with no matching target exits with success.
            bool isEnabled = true;
            foreach (String trailingArg in options.TrailingArguments)
            {
                String platformString = trailingArg.ToLower();
                foreach (ITarget target in options.Branch.Targets.Values)
                {
                    if (platformString.Equals(target.Platform.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        isEnabled &= target.Enabled;
                    }
                }
            }

            // Exit_Success only when every matched target is enabled.
            if (!isEnabled)
                return (Pipeline.Core.Constants.Exit_Failure);
            else
                return (Pipeline.Core.Constants.Exit_Success);
        }
    }
}
