using System;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public partial class IconStore
    {
        private partial class IconFrameKey
        {
            #region Methods
            /// <summary>
            /// Determines whether this key names the same icon frame as the specified key: the
            /// same source, size, theme background and enabled state.
            /// </summary>
            /// <param name="other">
            /// The key to compare with.
            /// </param>
            /// <returns>
            /// True if both keys name the same frame; otherwise, false.
            /// </returns>
            public Boolean Equals(IconFrameKey other)
            {
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                return Equals(this.Source, other.Source)
                    && this.Size == other.Size
                    && Equals(this.ThemeBackground, other.ThemeBackground)
                    && this.Enabled == other.Enabled;
            }
            #endregion Methods
        }
    }
}
