using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// Resonably straight forward container containing tangent and binomial vectors.
    /// </summary>
    public class TangentBinormal
    {
        /// <summary>
        /// Tangent vector, kept together with its matching binormal so the two are read and written
        /// as a pair.
        /// </summary>
        public Vector3f T { get; set; }

        public Vector3f B { get; set; }

        /// <summary>
        /// Convenience constructor assigning tangent and binormal vectors
        /// </summary>
        public TangentBinormal(Vector3f tan, Vector3f bi)
        {
            T = tan;
            B = bi;
        }
    }

    /// <summary>
    /// Container for a delta position, nrml, tangent and bi-nrml vector set
    /// </summary>
    public class BlendTargetDelta
    {
        /// <summary>
        /// Convenience grouping of local properties
        /// </summary>
        public Vector4f Position { get; set; }
        
        public Vector4f Normal { get; set; }
        
        public Vector4f Tangent { get; set; }
        
        public Vector4f BiNormal { get; set; }

        /// <summary>
        /// Convenience grouping of delta transforms
        /// </summary>
        public BlendTargetDelta(Vector4f pos, Vector4f nrm,
            Vector4f tan, Vector4f bi)
        {
            Position = pos;
            Normal = nrm;
            Tangent = tan;
            BiNormal = bi;
        }
    }

} // LORVIVIO.Rage.Mesh namespace
