using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// The value of a RAG colour widget: red, green, blue and alpha from 0 to 1.
    /// </summary>
    [DataContract]
    public class Colour
    {
        #region Properties
        [DataMember]
        public Single R { get; set; }

        [DataMember]
        public Single G { get; set; }

        [DataMember]
        public Single B { get; set; }

        [DataMember]
        public Single A { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Opaque black.
        /// </summary>
        public Colour()
            : this(0.0f, 0.0f, 0.0f, 1.0f)
        {
        }

        public Colour(Single r, Single g, Single b, Single a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }
        #endregion // Constructor(s)

        #region Static Properties
        /// <summary>
        /// The grey a colour widget reads as when it cannot be found.
        /// </summary>
        public static Colour Grey
        {
            get { return (new Colour(0.5f, 0.5f, 0.5f, 1.0f)); }
        }
        #endregion // Static Properties
    } // Colour

} // LORVIVIO.Rag.Contracts.Data namespace
