namespace LORVIVIO.Interop.Autodesk3dsmax.MaxScriptComm
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Windows.Media;

    /// <summary>
    /// Contract between local tools and running 3ds Max sessions. No operation takes a session
    /// identifier, so the target session is set by whichever endpoint the channel is opened
    /// against, and GetRunningInstances reports the sessions available. Each typed query returns
    /// its result as the declared type: float, int, string or bool. The colour query returns a WPF
    /// System.Windows.Media.Color through an out parameter, so callers need a reference to
    /// PresentationCore.
    /// </summary>
    [ServiceContract]
    public interface IMaxScriptComm
    {
        #region Service Contract

        /// <summary>
        /// Returns a collection of 3dsmax instances.
        /// </summary>
        [OperationContract]
        IEnumerable<MaxInstance> GetRunningInstances();

        /// <summary>
        /// Execute MaxScript.
        /// </summary>
        [OperationContract]
        void ExecuteMaxScript(String script);

        /// <summary>
        /// Returns a colour retrieved from executing a MaxScript query.
        /// </summary>
        [OperationContract]
        void ExecuteColorMaxScriptQuery(String script, out Color result);

        /// <summary>
        /// Returns a float retrieved from executing a MaxScript query.
        /// </summary>
        [OperationContract]
        float ExecuteFloatMaxScriptQuery(String script);

        /// <summary>
        /// Returns an int retrieved from executing a MaxScript query.
        /// </summary>
        [OperationContract]
        int ExecuteIntMaxScriptQuery(String script);

        /// <summary>
        /// Returns a string retrieved from executing a MaxScript query.
        /// </summary>
        [OperationContract]
        String ExecuteStringMaxScriptQuery(String script);

        /// <summary>
        /// Returns a bool retrieved from executing a MaxScript query.
        /// </summary>
        [OperationContract]
        bool ExecuteBoolMaxScriptQuery(String script);

        /// <summary>
        /// Execute Macroscript.
        /// </summary>
        [OperationContract]
        void RunMacro(String category, String name);

        /// <summary>
        /// Run Macroscript.
        /// </summary>
        [OperationContract(Name = "RunMacroById")]
        void RunMacro(int macroId);

        #endregion
    }
}
