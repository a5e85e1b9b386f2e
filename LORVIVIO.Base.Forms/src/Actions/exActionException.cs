/*
 * Exception type the action classes throw, for example when an action is added twice to one
 * control, with the three standard Exception constructors.
 */
using System;

namespace LORVIVIO.Base.Actions
{
    public class exActionException : Exception
    {
        #region Constructor(s)
        public exActionException()
            : base()
        {
        }

        public exActionException(String Message)
            : base(Message)
        {
        }

        public exActionException(String Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Base.Actions
