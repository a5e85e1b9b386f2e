using System;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Represents the method that will get called to retrive the context menu id for the
    /// specified item.
    /// </summary>
    /// <param name="item">
    /// The item to get the context menu id for.
    /// </param>
    /// <returns>
    /// The context menu id for the specified item.
    /// </returns>
    public delegate Guid GetContextMenuIdDelegate(object item);
}
