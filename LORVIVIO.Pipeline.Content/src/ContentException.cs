using System;

namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// Content-tree exception: the content XML could not be loaded or the tree is
    /// inconsistent.
    /// </summary>
    public class ContentException : Exception
    {
        public ContentException(String message)
            : base(message)
        {
        }

        public ContentException(String message, Exception inner)
            : base(message, inner)
        {
        }
    } // ContentException class

} // LORVIVIO.Pipeline.Content namespace
