using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Model.Statistics.Captures.Historical;
using LORVIVIO.Statistics.Common.Dto;

namespace LORVIVIO.Statistics.Common.Vertica.Report
{
    /// <summary>
    /// The types that travel as the untyped parameters and results of the report service.
    /// </summary>
    public static class VerticaReportCollection
    {
        #region Static Methods
        /// <summary>
        /// Known types of the report service: the report parameter data contracts of this
        /// assembly and the report result types (marked with ReportTypeAttribute) of the
        /// statistics common and statistics model assemblies, each also as a list, since reports
        /// return lists of them.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            IEnumerable<Type> parameterTypes = typeof(VerticaReportCollection).Assembly.GetTypes()
                .Where(type => type.IsDefined(typeof(DataContractAttribute), false));
            IEnumerable<Type> resultTypes = typeof(IDto).Assembly.GetTypes().Concat(typeof(HistoricalZoneResults).Assembly.GetTypes())
                .Where(type => type.IsDefined(typeof(ReportTypeAttribute), false));

            foreach (Type type in parameterTypes.Concat(resultTypes).Where(type => !type.IsAbstract && !type.IsGenericTypeDefinition))
            {
                yield return type;
                yield return typeof(List<>).MakeGenericType(type);
            }
        }
        #endregion // Static Methods
    } // VerticaReportCollection
} // LORVIVIO.Statistics.Common.Vertica.Report namespace
