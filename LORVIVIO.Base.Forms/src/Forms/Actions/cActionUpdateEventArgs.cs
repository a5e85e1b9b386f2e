/*
 * Empty event arguments that uiAction.Update receives; they carry no data.
 */
using System;

namespace LORVIVIO.Base.Forms.Actions
{
    public class cActionUpdateEventArgs : EventArgs
    {
    }
} // LORVIVIO.Base.Forms.Actions
