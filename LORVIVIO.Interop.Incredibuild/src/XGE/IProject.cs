using System;
using System.Collections.Generic;
using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE project: the tasks of one build and the environment they run in.
    /// </summary>
    public interface IProject
    {
        #region Properties
        /// <summary>
        /// Project name.
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Default environment.
        /// </summary>
        Environment DefaultEnvironment { get; set; }

        /// <summary>
        /// Toplevel tasks (task jobs and task groups).
        /// </summary>
        List<ICommandLineTask> Tasks { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Write the project to an XGE XML interface file.
        /// </summary>
        void Write(String filename);
        #endregion // Methods
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
