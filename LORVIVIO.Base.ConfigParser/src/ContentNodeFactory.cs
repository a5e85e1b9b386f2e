/*
 * Holds no state, and both Dispose overloads release nothing.
 */
using System;

namespace LORVIVIO.Base.ConfigParser
{
    public class ContentNodeFactory : IDisposable
    {
        public ContentNodeFactory()
        {

        }


        /// <summary>
        /// Does nothing for either value of disposing, so subclasses have no base cleanup to chain
        /// to.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
