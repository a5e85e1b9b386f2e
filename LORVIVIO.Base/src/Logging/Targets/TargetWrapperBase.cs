using System;

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Base for targets that decorate another target; flushing and shutdown are passed through to
    /// the wrapped target.
    /// </summary>
    public abstract class TargetWrapperBase : LogTargetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Targets.TargetWrapperBase"/> class.
        /// </summary>
        protected TargetWrapperBase(ILogTarget wrappedTarget)
            : base(true, true, true)
        {
            if (wrappedTarget == null)
                throw new ArgumentNullException("wrappedTarget");
            this._wrappedTarget = wrappedTarget;
        }
        #endregion // Constructor(s)

        #region IDisposable Pattern

        /// <summary>
        /// Flush any messages cached away to the target.
        /// </summary>
        public override void Flush()
        {
            this._wrappedTarget.Flush();
        }

        /// <summary>
        /// Cleans up the logger because it is shutting down.
        /// </summary>
        public override void Shutdown()
        {
            // The wrapper shuts down first, so it stops taking messages before the wrapped target
            // goes away.
            base.Shutdown();
            this._wrappedTarget.Shutdown();
        }
        #endregion // IDisposable Pattern

        #region Properties

        public ILogTarget WrappedTarget
        {
            get { return this._wrappedTarget; }
        }
        #endregion // Properties

        #region Member Data

        private readonly ILogTarget _wrappedTarget;
        #endregion // Member Data
    } // TargetWrapperBase
} // LORVIVIO.Base.Logging.Targets
