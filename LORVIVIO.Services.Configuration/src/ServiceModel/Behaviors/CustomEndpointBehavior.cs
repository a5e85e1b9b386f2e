using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace LORVIVIO.Services.Configuration.ServiceModel.Behaviors
{

    /// <summary>
    /// Lifts the serializer's object graph limit on every operation of an endpoint: endpoints made
    /// from the services configuration have no dataContractSerializer behaviour element, and the
    /// services return large lists of versions and sessions.
    /// </summary>
    public class CustomEndpointBehavior : IEndpointBehavior
    {
        #region IEndpointBehavior Implementation
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            LiftObjectGraphLimit(endpoint);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            LiftObjectGraphLimit(endpoint);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion // IEndpointBehavior Implementation

        #region Private Methods
        private static void LiftObjectGraphLimit(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior serializerBehaviour =
                    operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (serializerBehaviour != null)
                    serializerBehaviour.MaxItemsInObjectGraph = Int32.MaxValue;
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Services.Configuration.ServiceModel.Behaviors namespace
