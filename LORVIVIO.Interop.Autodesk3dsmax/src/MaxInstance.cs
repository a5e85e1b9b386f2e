/*
 * Wraps a running 3ds Max process and identifies each instance only by its process id. The public
 * constructor checks a pid against the main module's file name. GetRunningInstances instead finds
 * processes by name and uses the private constructor, which skips that check. Equals, GetHashCode
 * and CompareTo all use the id, so two wrappers of one process are equal and sort by pid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LORVIVIO.Interop.Autodesk3dsmax
{
    public sealed class MaxInstance : IComparable<MaxInstance>
    {
        #region Constants
        private static readonly String MAX_PROCESS_EXE = "3dsmax";
        #endregion // Constants
        
        #region Properties
        public Process Process
        {
            get;
            private set;
        }

        public MaxVersion Version
        {
            get;
            private set;
        }

        public Uri MaxScriptCommConnection
        {
            get;
            private set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// GetProcessById throws ArgumentException when no such process runs, and reading
        /// MainModule of another process can throw before the name test. A module named
        /// "3DSMAX.EXE" passes, since the extension is dropped and case ignored.
        /// </summary>
        public MaxInstance(int pid)
        {
            Process p = Process.GetProcessById(pid);
            if (MAX_PROCESS_EXE.Equals(Path.GetFileNameWithoutExtension(p.MainModule.ModuleName), StringComparison.OrdinalIgnoreCase))
            {
                this.Process = p;
            }
            else
            {
                throw (new NotSupportedException("Not valid Autodesk 3dsmax process module."));
            }
        }

        private MaxInstance(Process p)
        {
            this.Process = p;
        }
        #endregion

        #region Object Overrides
        public override bool Equals(object obj)
        {
            if (!(obj is MaxInstance))
                return (false);
            return ((obj as MaxInstance).Process.Id.Equals(this.Process.Id));
        }

        public override int GetHashCode()
        {
            return (this.Process.Id.GetHashCode());
        }
        #endregion

        #region IComparable Interface Methods
        public int CompareTo(MaxInstance o)
        {
            return (this.Process.Id.CompareTo(o.Process.Id));
        }
        #endregion

        #region Static Controller Methods
        /// <summary>
        /// Get array of running instances (checks process names).
        /// </summary>
        /// <returns>Array of running instances.</returns>
        public static MaxInstance[] GetRunningInstances()
        {
            List<MaxInstance> ret = new List<MaxInstance>();
            Process[] processes = Process.GetProcessesByName(MAX_PROCESS_EXE);
            foreach (Process p in processes)
                ret.Add(new MaxInstance(p));

            // Sorting uses CompareTo, so the array is in ascending process id order.
            ret.Sort();
            return (ret.ToArray());
        }
        #endregion // Static Controller Methods
    } // MaxInstance class
}
