/*
 * Defines the service contract between the automation server, its workers and job submitters, and
 * lets the polymorphic job, result and trigger classes cross it. The contract and each operation
 * declare the concrete classes behind IJob, IJobResult and ITrigger as known types.
 * ServiceKnownTypes.Apply also copies Job.KnownTypes() into every operation of an endpoint and
 * installs a serializer behaviour that adds them to each serializer made.
 * AutomationKnownTypesAttribute, placed on a service class, runs Apply on the host's endpoints
 * while the host opens, before any message is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.Pipeline.Automation.Common.Services
{
    /// <summary>
    /// The automation server's service for workers and job submitters: workers register and report finished
    /// jobs; submitters enqueue jobs.
    /// </summary>
    [ServiceContract(Namespace = "")]
    [ServiceKnownType(typeof(Jobs.Job))]
    [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
    [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
    [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
    [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
    [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
    [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
    [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
    [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
    [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
    [ServiceKnownType(typeof(Jobs.MapExportJob))]
    [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
    [ServiceKnownType(typeof(Jobs.JobResult))]
    [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
    [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
    [ServiceKnownType(typeof(Jobs.IJobResult[]))]
    [ServiceKnownType(typeof(Triggers.FilesTrigger))]
    [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
    [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
    [ServiceKnownType(typeof(Triggers.TimedTrigger))]
    [ServiceKnownType(typeof(Triggers.MultiTrigger))]
    [ServiceKnownType(typeof(Triggers.ITrigger[]))]
    public interface IAutomationService
    {
        /// <summary>
        /// Register a worker by its own service address and capability; returns its id.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Jobs.Job))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
        [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
        [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
        [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
        [ServiceKnownType(typeof(Jobs.MapExportJob))]
        [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
        [ServiceKnownType(typeof(Jobs.JobResult))]
        [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
        [ServiceKnownType(typeof(Jobs.IJobResult[]))]
        [ServiceKnownType(typeof(Triggers.FilesTrigger))]
        [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
        [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
        [ServiceKnownType(typeof(Triggers.TimedTrigger))]
        [ServiceKnownType(typeof(Triggers.MultiTrigger))]
        [ServiceKnownType(typeof(Triggers.ITrigger[]))]
        Guid RegisterWorker(String workerConnection, Capability capability);

        /// <summary>
        /// Takes the id that RegisterWorker returned.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Jobs.Job))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
        [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
        [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
        [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
        [ServiceKnownType(typeof(Jobs.MapExportJob))]
        [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
        [ServiceKnownType(typeof(Jobs.JobResult))]
        [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
        [ServiceKnownType(typeof(Jobs.IJobResult[]))]
        [ServiceKnownType(typeof(Triggers.FilesTrigger))]
        [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
        [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
        [ServiceKnownType(typeof(Triggers.TimedTrigger))]
        [ServiceKnownType(typeof(Triggers.MultiTrigger))]
        [ServiceKnownType(typeof(Triggers.ITrigger[]))]
        void UnregisterWorker(Guid id);

        /// <summary>
        /// Takes the id that RegisterWorker returned and answers with a flag rather than an error.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Jobs.Job))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
        [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
        [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
        [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
        [ServiceKnownType(typeof(Jobs.MapExportJob))]
        [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
        [ServiceKnownType(typeof(Jobs.JobResult))]
        [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
        [ServiceKnownType(typeof(Jobs.IJobResult[]))]
        [ServiceKnownType(typeof(Triggers.FilesTrigger))]
        [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
        [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
        [ServiceKnownType(typeof(Triggers.TimedTrigger))]
        [ServiceKnownType(typeof(Triggers.MultiTrigger))]
        [ServiceKnownType(typeof(Triggers.ITrigger[]))]
        bool IsWorkerRegistered(Guid id);

        /// <summary>
        /// Queue a job on the server task of its role; false when no task takes it.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Jobs.Job))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
        [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
        [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
        [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
        [ServiceKnownType(typeof(Jobs.MapExportJob))]
        [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
        [ServiceKnownType(typeof(Jobs.JobResult))]
        [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
        [ServiceKnownType(typeof(Jobs.IJobResult[]))]
        [ServiceKnownType(typeof(Triggers.FilesTrigger))]
        [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
        [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
        [ServiceKnownType(typeof(Triggers.TimedTrigger))]
        [ServiceKnownType(typeof(Triggers.MultiTrigger))]
        [ServiceKnownType(typeof(Triggers.ITrigger[]))]
        bool EnqueueJob(IJob job);

        /// <summary>
        /// A worker reports a job it finished, with its results.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Jobs.Job))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CommandRunnerJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilderJob))]
        [ServiceKnownType(typeof(Jobs.CodeBuilder2Job))]
        [ServiceKnownType(typeof(Jobs.CutSceneRPFBuilderJob))]
        [ServiceKnownType(typeof(Jobs.ScriptBuilderJob))]
        [ServiceKnownType(typeof(Jobs.BaseSmokeTestJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTestMetricsJob))]
        [ServiceKnownType(typeof(Jobs.SmokeTesMonitorOutputLJob))]
        [ServiceKnownType(typeof(Jobs.MapExportJob))]
        [ServiceKnownType(typeof(Jobs.FrameCaptureJob))]
        [ServiceKnownType(typeof(Jobs.JobResult))]
        [ServiceKnownType(typeof(Jobs.SubmittedChangelistJobResult))]
        [ServiceKnownType(typeof(Jobs.AssetBuilderJobResult))]
        [ServiceKnownType(typeof(Jobs.IJobResult[]))]
        [ServiceKnownType(typeof(Triggers.FilesTrigger))]
        [ServiceKnownType(typeof(Triggers.ChangelistTrigger))]
        [ServiceKnownType(typeof(Triggers.UserRequestTrigger))]
        [ServiceKnownType(typeof(Triggers.TimedTrigger))]
        [ServiceKnownType(typeof(Triggers.MultiTrigger))]
        [ServiceKnownType(typeof(Triggers.ITrigger[]))]
        void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults);
    } // IAutomationService
} // LORVIVIO.Pipeline.Automation.Common.Services namespace

namespace LORVIVIO.Pipeline.Automation.Common.Services
{
    /// <summary>
    /// The job, result and trigger classes that the automation contracts' operations carry where they declare
    /// interfaces (IJob, IJobResult, ITrigger), given to an endpoint's operations (Mono's hosts and clients do not
    /// take them from the contracts' attributes).
    /// </summary>
    public static class ServiceKnownTypes
    {
        /// <summary>
        /// Apply may run several times for one endpoint, since the attribute below calls it from
        /// both Validate and AddBindingParameters. A repeat call changes nothing: types are added
        /// only when absent, and an operation already carrying KnownTypesSerializerBehavior is
        /// skipped.
        /// </summary>
        public static void Apply(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            // Built once, so every operation and every replacement behaviour share this single
            // list instead of calling Job.KnownTypes() again.
            IList<Type> types = Job.KnownTypes().ToList();
            // Every operation of the contract gets the whole list, not just those whose parameters
            // are declared as IJob, IJobResult or ITrigger.
            foreach (System.ServiceModel.Description.OperationDescription operation in endpoint.Contract.Operations)
            {
                foreach (Type type in types)
                {
                    // The Contains check keeps repeated Apply calls and types that the operation's
                    // attributes already declare from being added twice.
                    if (!operation.KnownTypes.Contains(type))
                        operation.KnownTypes.Add(type);
                }
                // Mono's formatters take an operation's known types only for asynchronous operations; its serialiser
                // behaviour is asked for every serialiser, so it adds them.
                System.ServiceModel.Description.DataContractSerializerOperationBehavior behavior =
                    operation.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                // An earlier Apply already installed the replacement here; wrapping it again would
                // stack one replacement inside another.
                if (behavior is KnownTypesSerializerBehavior)
                    continue;
                // Find returns the first matching behaviour. Leaving the original in place next to
                // the replacement would keep two serializer behaviours on the operation, and a
                // later Apply would find the original again.
                if (null != behavior)
                    operation.Behaviors.Remove(behavior);
                // The replaced behaviour is handed over so its format settings carry across. When
                // the operation had none, a default DataContractFormatAttribute is used.
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation, behavior, types));
            }
        }

        /// <summary>
        /// Serialiser behaviour that adds the automation known types to every serialiser it makes.
        /// </summary>
        private sealed class KnownTypesSerializerBehavior : System.ServiceModel.Description.DataContractSerializerOperationBehavior
        {
            /// <summary>
            /// The list shared from Apply, merged into the known types of every serializer this
            /// behaviour creates.
            /// </summary>
            private readonly IList<Type> m_Types;

            /// <summary>
            /// Of the replaced behaviour, only its DataContractFormatAttribute and
            /// MaxItemsInObjectGraph are taken over.
            /// </summary>
            public KnownTypesSerializerBehavior(System.ServiceModel.Description.OperationDescription operation,
                System.ServiceModel.Description.DataContractSerializerOperationBehavior replaced, IList<Type> types)
                : base(operation, (null != replaced) ? replaced.DataContractFormatAttribute : new DataContractFormatAttribute())
            {
                m_Types = types;
                // Keeps the graph size limit set on the replaced behaviour, so swapping behaviours
                // does not return that limit to the default.
                if (null != replaced)
                    this.MaxItemsInObjectGraph = replaced.MaxItemsInObjectGraph;
            }

            public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, String name, String ns, IList<Type> knownTypes)
            {
                // Union keeps the caller's types first and drops repeats, and a null list from the
                // caller counts as empty. For example, caller [A, Job] with m_Types [Job, B] gives
                // [A, Job, B].
                return (base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Union(m_Types).ToList()));
            }

            /// <summary>
            /// The XmlDictionaryString overload merges the types the same way, so serializers
            /// created through either overload see the automation types.
            /// </summary>
            public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, System.Xml.XmlDictionaryString name,
                System.Xml.XmlDictionaryString ns, IList<Type> knownTypes)
            {
                return (base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Union(m_Types).ToList()));
            }
        } // KnownTypesSerializerBehavior
    } // ServiceKnownTypes
} // LORVIVIO.Pipeline.Automation.Common.Services namespace

namespace LORVIVIO.Pipeline.Automation.Common.Services
{
    /// <summary>
    /// Service behaviour that gives the service's endpoints the automation known types (see ServiceKnownTypes)
    /// when its host opens.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AutomationKnownTypesAttribute : Attribute, System.ServiceModel.Description.IServiceBehavior
    {
        /// <summary>
        /// Runs while the host gathers binding parameters. Applying here as well covers every
        /// endpoint in the collection the host passes, and Apply's checks make a repeat a no-op.
        /// </summary>
        public void AddBindingParameters(System.ServiceModel.Description.ServiceDescription serviceDescription,
            System.ServiceModel.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<System.ServiceModel.Description.ServiceEndpoint> endpoints,
            System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
            // Each endpoint gets the known types and the replacement serializer behaviour on all
            // its operations.
            foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in endpoints)
                ServiceKnownTypes.Apply(endpoint);
        }

        /// <summary>
        /// Nothing is needed at dispatch time: the known types and serializer behaviours are
        /// already on the operation descriptions.
        /// </summary>
        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// Used to change the description rather than to check it; nothing is ever rejected here.
        /// </summary>
        public void Validate(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // Covers every endpoint in the service description, whichever of the two host
            // callbacks reaches it first.
            foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in serviceDescription.Endpoints)
                ServiceKnownTypes.Apply(endpoint);
        }
    } // AutomationKnownTypesAttribute
} // LORVIVIO.Pipeline.Automation.Common.Services namespace
