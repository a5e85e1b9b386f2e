using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace LORVIVIO.Statistics.Common.Vertica.Report
{
    /// <summary>
    /// Serializes an operation's messages with the report service's known types
    /// (<see cref="VerticaReportCollection"/>) for runtimes that do not take them from the
    /// contract's ServiceKnownType provider; the service host and its clients apply it.
    /// </summary>
    public class VerticaKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        #region Constructor(s)
        public VerticaKnownTypesBehavior(OperationDescription operation)
            : base(operation)
        {
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Puts the behaviour on every operation of an endpoint, in place of the plain one.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior existing = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (existing is VerticaKnownTypesBehavior)
                    continue;
                VerticaKnownTypesBehavior behavior = new VerticaKnownTypesBehavior(operation);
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
            return new DataContractSerializer(type, name, ns, WithReportTypes(knownTypes),
                this.MaxItemsInObjectGraph, this.IgnoreExtensionDataObject, false, this.DataContractSurrogate);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, WithReportTypes(knownTypes),
                this.MaxItemsInObjectGraph, this.IgnoreExtensionDataObject, false, this.DataContractSurrogate);
        }
        #endregion // Overrides

        #region Private Methods
        private static IEnumerable<Type> WithReportTypes(IList<Type> knownTypes)
        {
            return (knownTypes ?? Enumerable.Empty<Type>()).Concat(VerticaReportCollection.GetKnownTypes(null)).Distinct();
        }
        #endregion // Private Methods
    } // VerticaKnownTypesBehavior
} // LORVIVIO.Statistics.Common.Vertica.Report namespace
