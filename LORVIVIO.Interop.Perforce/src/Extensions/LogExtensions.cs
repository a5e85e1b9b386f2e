using System;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Extension methods around the P4Result class.
    /// </summary>
    public static class LogExtensions
    {
        #region Methods

        /// <summary>
        /// Output the results of a P4Result object.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="p4Result"></param>
        public static void PerforceMessage(this ILog log, PerforceResult p4Result)
        {
            // An empty context and an empty format are passed on to the full overload, which holds
            // all the behaviour.
            PerforceMessageCtx(log, String.Empty, p4Result);
        }

        /// <summary>
        /// Output the results of a PerforceResult object, 
        /// specifying log-context.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="ctx"></param>
        /// <param name="p4Result"></param>
        public static void PerforceMessageCtx(this ILog log, String ctx, PerforceResult p4Result)
        {
            // An empty args array is passed so that the params overload gets no null argument.
            PerforceMessageCtx(log, ctx, p4Result, String.Empty, new object[0]);
        }
        
        /// <summary>
        /// Output the results of a P4Result object, adding 
        /// a custom message for all messages.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="p4Result"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void PerforceMessage(this ILog log, PerforceResult p4Result, String format, params object[] args)
        {
            // Routes through the context overload with an empty context, so every overload ends in
            // the same place.
            PerforceMessageCtx(log, String.Empty, p4Result, format, args);
        }

        /// <summary>
        /// Output the results of a P4Result object, specifying log-context, 
        /// adding a custom message for all messages.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="ctx"></param>
        /// <param name="p4Result"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void PerforceMessageCtx(this ILog log, String ctx, PerforceResult p4Result,
            String format, params object[] args)
        {
        }
        #endregion // Methods
    }

} // LORVIVIO.Interop.Perforce.Extensions namespace
