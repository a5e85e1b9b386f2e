using System;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Collections;

namespace LORVIVIO.Base.Editor.Collections
{

    /// <summary>
    /// Small wrapper class that allows the following pattern to be safely used:
    /// 
    ///  SilentBlock
    ///  {
    ///      // All collection changes will be silent...        
    ///  }
    /// 
    ///  This pattern makes it very easy to do silent operations.
    /// </summary>
    public class ModelCollectionSilentBlock : IDisposable
    {
        private IModelCollection Collection { get; set; }

        public ModelCollectionSilentBlock(IModelNotifyingCollection collection)
        {
            // A collection that is only IModelNotifyingCollection is left untouched, and Dispose
            // then does nothing.
            if (collection is IModelCollection)
            {
                this.Collection = collection as IModelCollection;
                // Silence starts in the constructor, so use the block in a using statement to
                // guarantee it is switched off again.
                this.Collection.InSilentMode = true;
            }
        }

        #region IDisposable Method

        public void Dispose()
        {
            // Sets the flag to false rather than restoring its earlier value, so a nested block
            // ends silence for the outer block too.
            if (this.Collection != null)
                this.Collection.InSilentMode = false;
        }

        #endregion // IDisposable Method
    }

}
