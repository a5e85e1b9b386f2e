/*
 * Collects window handles by enumerating either all top-level windows or the children of one
 * window through a native callback, storing each handle in a read-only collection. Each GetWindows
 * call replaces Items with a new collection before enumeration starts, so earlier results are
 * discarded.
 */
using System;
using System.Collections;

namespace LORVIVIO.Base.Win32
{
    public class EnumWindows : object
    {
        private EnumWindowsCollection items = null;

        public EnumWindowsCollection Items
        {
            get
            {
                return items;
            }
        }

        private delegate int EnumWindowsProc(IntPtr hwnd,int lParam);

        public void GetWindows()
        {
            items=new EnumWindowsCollection();
            API.EnumWindows(new API.EnumWindowsProc(WindowEnum), 0);
        }

        public void GetWindows(IntPtr hWndParent)
        {
            items=new EnumWindowsCollection();
            API.EnumChildWindows(hWndParent, new API.EnumWindowsProc(WindowEnum), 0);
        }

        private int WindowEnum(IntPtr hWnd, int lParam)
        {
            // A return of 1 tells the native enumeration to continue, and 0 tells it to stop.
            if (OnWindowEnum(hWnd))
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Subclasses can override this to filter handles or to stop early by returning false.
        /// </summary>
        protected virtual bool OnWindowEnum(IntPtr hWnd)
        {
            items.Add(hWnd);
            return true;
        }
    }

    #region Components

    public class EnumWindowsCollection : System.Collections.ReadOnlyCollectionBase
    {
        /// <summary>
        /// Wraps each handle in an EnumWindowsItem. The indexer below casts it back and throws for
        /// an index out of range.
        /// </summary>
        public void Add(IntPtr hWnd)
        {
            EnumWindowsItem enumWindowsItem=new EnumWindowsItem(hWnd);
            InnerList.Add(enumWindowsItem);
        }

        public EnumWindowsItem this[int index]
        {
            get
            {
                return (EnumWindowsItem) this.InnerList[index];
            }
        }
    }
    #endregion
}
