/*
 * Holds the frames of an icon in a list and checks each frame as it is added: it must be non-null,
 * square, and between 1 and 256 pixels on a side. Every other member passes straight through to
 * the list, so removing, clearing and lookup perform no checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class IconBitmapFrameCollection : ICollection<BitmapFrame>
    {
        #region Fields
        /// <summary>
        /// The frames held by this collection.
        /// </summary>
        private readonly List<BitmapFrame> _frames;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="IconBitmapFrameCollection"/> class.
        /// </summary>
        internal IconBitmapFrameCollection()
        {
            _frames = new List<BitmapFrame>();
        }
        #endregion Constructors

        #region Properties
        public int Count
        {
            get { return _frames.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }
        #endregion Properties

        #region Methods
        public void Add(BitmapFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }
            
            // A 32 by 16 frame is rejected here with an ArgumentException that carries no message.
            if (frame.PixelWidth != frame.PixelHeight)
            {
                throw new ArgumentException();
            }
            
            // Only the width needs testing because the previous check already made the height
            // equal to it; a 0-pixel or a 300-pixel frame throws.
            if (frame.PixelWidth < 1 || frame.PixelWidth > 256)
            {
                throw new ArgumentException();
            }

            // There is no duplicate check, so the same frame can be added twice, and Remove then
            // takes out only its first occurrence.
            _frames.Add(frame);
        }

        public void Clear()
        {
            _frames.Clear();
        }

        public bool Contains(BitmapFrame frame)
        {
            return _frames.Contains(frame);
        }

        public void CopyTo(BitmapFrame[] array, int arrayIndex)
        {
            _frames.CopyTo(array, arrayIndex);
        }

        public IEnumerator<BitmapFrame> GetEnumerator()
        {
            return _frames.GetEnumerator();
        }

        public bool Remove(BitmapFrame frame)
        {
            return _frames.Remove(frame);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _frames.GetEnumerator();
        }
        #endregion
    } // LORVIVIO.Editor.UI.Media.Imaging.IconBitmapFrameCollection {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
