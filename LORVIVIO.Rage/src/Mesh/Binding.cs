/*
 * Holds up to four matrix index and weight pairs for one vertex and moves them through a
 * MeshSerialiser in either direction. Reading first resets both lists to four zero slots so that
 * Serialise can assign them by index. Each slot is then a weight followed by its matrix index, and
 * the first zero weight ends the list.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// 
    /// </summary>
    public class Binding
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Binding()
        {
            // The lists start empty, but Serialise indexes slots 0 to 3 of both when writing, so
            // by then they must hold four entries each, as Reset leaves them.
            m_Matrices = new List<int>();
            m_Weights = new List<float>();
        }
        #endregion Constructor(s)

        #region Private Member Data
        private IEnumerable<int> m_Matrices;
        private IEnumerable<float> m_Weights;
        private bool m_IsPassThrough;
        #endregion Private Member Data

        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<int> Matrices
        {
            get { return m_Matrices; }
            set { m_Matrices = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<float> Weights
        {
            get { return m_Weights; }
            set { m_Weights = value; }
        }
        #endregion Public Properties

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public bool IsPassThrough
        {
            get { return m_IsPassThrough; }
            set { m_IsPassThrough = value; }
        }

        #endregion Properties

        #region Private Member Data
        private readonly int MAX_MATRICES_PER_VERTEX = 4;
        #endregion Private Member Data

        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        private void Reset()
        {
            ((List<int>)Matrices).Clear();
            ((List<float>)Weights).Clear();

            // The bound is Mesh's shared constant, so after Reset both lists hold exactly four
            // zero entries.
            for (int i = 0; i < Mesh.MAX_MATRICES_PER_VERTEX; i++)
            {
                ((List<int>)Matrices).Add(0);
                ((List<float>)Weights).Add(0.0f);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialiser"></param>
        public void Serialise(MeshSerialiser serialiser)
        {
            if (!serialiser.Writing)
                Reset();

            for (int i = 0; i < Mesh.MAX_MATRICES_PER_VERTEX; i++)
            {
                float weight = ((List<float>)this.Weights)[i];
                serialiser.Serialise(ref weight);
                ((List<float>)this.Weights)[i] = weight;

                // A zero weight ends the list: neither its matrix index nor any later slot is
                // serialised. For weights 0.7, 0.3, 0, 0 the stream holds 0.7, m0, 0.3, m1, 0.
                if (0.0f == ((List<float>)this.Weights)[i])
                    break;

                if (serialiser.Tokenizer.IsBinary())
                {
                    // The index is carried as a byte in both modes, so only values 0 to 255 keep
                    // their value through a round trip.
                    Byte matrix = (Byte)((List<int>)this.Matrices)[i];
                    serialiser.Serialise(ref matrix);
                    ((List<int>)this.Matrices)[i] = (int)matrix;
                }
                else
                {
                    Byte matrix = (Byte)((List<int>)this.Matrices)[i];
                    serialiser.Serialise(ref matrix);
                    ((List<int>)this.Matrices)[i] = (int)matrix;
                }
            }
        }
        #endregion Controller Methods
    }
}
