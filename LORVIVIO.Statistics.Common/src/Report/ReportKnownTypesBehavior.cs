using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Model.Statistics.Platform;

namespace LORVIVIO.Statistics.Common.Report
{
    /// <summary>
    /// Serializes an operation's messages with the known types of its contract (for the report
    /// service, the reports' result types of <see cref="GetKnownTypes"/>) for runtimes that do
    /// not hand them to the serializer; the service host and its clients apply it.
    /// </summary>
    public class ReportKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        #region Member Data
        private readonly OperationDescription m_operation;
        #endregion // Member Data

        #region Constructor(s)
        public ReportKnownTypesBehavior(OperationDescription operation)
            : base(operation)
        {
            m_operation = operation;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// The result types of the server's reports, which travel as the report service's untyped
        /// results: the types marked <see cref="ReportTypeAttribute"/> here and in
        /// LORVIVIO.Model.Statistics, each alone and in a list.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            IEnumerable<Type> types = typeof(IStatsReport).Assembly.GetTypes().Concat(typeof(ResourceBucket).Assembly.GetTypes());
            foreach (Type type in types.Where(type => type.IsDefined(typeof(ReportTypeAttribute), false) && !type.IsAbstract && !type.IsGenericTypeDefinition))
            {
                yield return type;
                yield return typeof(List<>).MakeGenericType(type);
            }
        }

        /// <summary>
        /// Puts the behaviour on every operation of an endpoint, in place of the plain one.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior existing = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                ReportKnownTypesBehavior behavior = new ReportKnownTypesBehavior(operation);
                if (existing != null)
                {
                    behavior.MaxItemsInObjectGraph = existing.MaxItemsInObjectGraph;
                    operation.Behaviors.Remove(existing);
                }
                operation.Behaviors.Add(behavior);
            }
        }
        #endregion // Static Methods

        #region Overrides
        public override XmlObjectSerializer CreateSerializer(Type type, String name, String ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, (knownTypes ?? Enumerable.Empty<Type>()).Concat(m_operation.KnownTypes).Distinct(),
                this.MaxItemsInObjectGraph, this.IgnoreExtensionDataObject, false, this.DataContractSurrogate);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, (knownTypes ?? Enumerable.Empty<Type>()).Concat(m_operation.KnownTypes).Distinct(),
                this.MaxItemsInObjectGraph, this.IgnoreExtensionDataObject, false, this.DataContractSurrogate);
        }
        #endregion // Overrides
    } // ReportKnownTypesBehavior
} // LORVIVIO.Statistics.Common.Report namespace
