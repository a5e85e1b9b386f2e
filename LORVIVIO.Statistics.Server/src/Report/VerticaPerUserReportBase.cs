/*
 * Base for Vertica reports over a chosen set of users. It holds the user selection and the date
 * range, and SetDefaultParams copies them into a PerUserParams object. Users can be given as
 * handle/platform-name pairs, as gamer group names, or both. Both kinds are turned into
 * handle/TELLAVOPlatform tuples and merged into a single list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Server.Report.Util;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Server.Report
{
    internal abstract class VerticaPerUserReportBase<TResult> : VerticaReportBase<TResult>
        where TResult : class
    {
        #region Import Properties

        // Composite parameter consisting of a Gamer Handle plus a Platform Name
        [ReportParameter()]
        public List<Tuple<String, String>> GamerHandlePlatformPairs { get; set; }
        [ReportParameter()]
        public List<String> GamerGroups { get; set; }

        [ReportParameter()]
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// EndDate is checked by the ValidateEndDate method of Validation, as named in the
        /// attribute.
        /// </summary>
        [ReportParameter("ValidateEndDate", typeof(Validation))]
        public DateTime? EndDate { get; set; }

        #endregion

        #region Constructor(s)
        public VerticaPerUserReportBase(String name)
            : base(name)
        {
        }
        #endregion

        protected void SetDefaultParams(IRepositoryLocator locator, PerUserParams parameters)
        {
            // Any() is called directly on both lists, so a null list throws instead of being
            // treated as empty.
            if (!this.GamerHandlePlatformPairs.Any() && !this.GamerGroups.Any())
            {
                throw new ArgumentException("At least one of GamerHandlePlatformPairs and GamerGroups must be provided.");
            }
            
            // Ensure that we don't submit duplicates by using a HashSet
            ISet<Tuple<String, TELLAVOPlatform>> pairs = new HashSet<Tuple<String, TELLAVOPlatform>>();
            if (this.GamerHandlePlatformPairs.Any())
            {
                pairs.AddRange(ConvertGamerPlatformTuples(this.GamerHandlePlatformPairs));
            }
            if (this.GamerGroups.Any())
            {
                // Tuple equality compares its components, so a handle given both explicitly and
                // through a group on the same platform is kept once.
                pairs.AddRange(ConvertGamerGroups(locator, this.GamerGroups));
            }
            // The list takes the set's enumeration order, not the order the pairs were given in.
            parameters.GamerHandlePlatformPairs = pairs.ToList();

            parameters.StartDate = this.StartDate;
            parameters.EndDate = this.EndDate;

        }
    }
} // LORVIVIO.Statistics.Server.Report
