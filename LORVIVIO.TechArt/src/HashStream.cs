/*
 * Builds one hash from a stream of bytes by cutting it into fixed-size blocks, hashing each block
 * on the thread pool, and on Close hashing the block hashes and the child streams' values joined
 * together. Child streams share the parent's controller and block size, and the parent's Close
 * waits for each child to be closed. The static GetBytes helpers turn floats, vectors and matrices
 * into bytes for Digest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt
{
    public sealed class HashStream
    {
        #region Static Properties And Functions

        /// <summary>
        /// Every NaN maps to this one byte pattern, so NaNs with different payload bits feed the
        /// same bytes into the hash.
        /// </summary>
        private static readonly byte[] NAN_BYTE_ARRAY = BitConverter.GetBytes(Single.NaN);

        public static byte[] GetBytes(Single value)
        {
            if (Single.IsNaN(value))
                return NAN_BYTE_ARRAY;

            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(Matrix matrix)
        {
            // Sixteen floats of four bytes each in order M11 to M44, giving 64 bytes.
            return ArrayUtilities.Concatenate(
                GetBytes(matrix.M11),GetBytes(matrix.M12),GetBytes(matrix.M13),GetBytes(matrix.M14),
                GetBytes(matrix.M21),GetBytes(matrix.M22),GetBytes(matrix.M23),GetBytes(matrix.M24),
                GetBytes(matrix.M31),GetBytes(matrix.M32),GetBytes(matrix.M33),GetBytes(matrix.M34),
                GetBytes(matrix.M41),GetBytes(matrix.M42),GetBytes(matrix.M43),GetBytes(matrix.M44)
            );
        }

        public static byte[] GetBytes(Vector2 value)
        {
            return ArrayUtilities.Concatenate(
                GetBytes(value.X),
                GetBytes(value.Y)
            );
        }

        public static byte[] GetBytes(Vector3 value)
        {
            return ArrayUtilities.Concatenate(
                GetBytes(value.X),
                GetBytes(value.Y),
                GetBytes(value.Z)
            );
        }

        public static byte[] GetBytes(Vector4 value)
        {
            return ArrayUtilities.Concatenate(
                GetBytes(value.X),
                GetBytes(value.Y),
                GetBytes(value.Z),
                GetBytes(value.W)
            );
        }

        #endregion

        #region Properties

        public HashController HashController { get; }

        /// <summary>
        /// Number of bytes used to calculate each hash.
        /// The bigger this number, the more memory is consumed.
        /// The smaller this number, the more hashes are required.
        /// </summary>
        public Int32 BlockSize { get; }

        /// <summary>
        /// Child values are appended in the order the children were opened.
        /// </summary>
        private List<HashStream> SubStreams { get; } = new List<HashStream>();

        private List<Task<byte[]>> ComputeTasks { get; } = new List<Task<byte[]>>();
        

        #endregion

        #region Constructors

        public HashStream(HashController hashController, Int32 blockSize)
        {
            HashController = hashController;
            BlockSize = blockSize;
            CurrentBlockCounter = 0;
            CurrentBlock = new byte[BlockSize];
        }

        public HashStream OpenChildStream()
        {
            HashStream childStream = new HashStream(HashController, BlockSize);
            SubStreams.Add(childStream);
            return childStream;
        }

        #endregion

        #region Private Properties

        private byte[] CurrentBlock { get; set; }
        
        private Int32 CurrentBlockCounter { get; set; }

        public Boolean Closed { get; private set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// A full block is queued only when the next byte arrives. For example, with BlockSize 4
        /// and 8 bytes digested, only the first block is queued; the second stays in CurrentBlock
        /// with the counter at 4 until Close queues it.
        /// </summary>
        public void Digest(params byte[] buffer)
        {
            if (Closed || Closing)
                throw new InvalidOperationException("HashStream has been closed or is in process of closing so no more bytes can be digested.");

            foreach (Byte value in buffer)
            {
                if (CurrentBlockCounter == BlockSize)
                {
                    QueueBlock(CurrentBlock);
                    // A new array is needed because the queued task still reads the old one.
                    CurrentBlock = new byte[BlockSize];
                    CurrentBlockCounter = 0;
                }

                CurrentBlock[CurrentBlockCounter] = value;
                CurrentBlockCounter++;
            }
        }

        #endregion

        #region Private Functions

        private void QueueBlock(byte[] buffer)
        {
            // Tasks are kept in queue order, so Close joins the block hashes in stream order
            // whatever order the tasks finish in.
            ComputeTasks.Add(Task.Run(() => HashController.Hash(buffer)));
        }

        #endregion

        #region Close

        private Boolean Closing { get; set; }

        public void Close()
        {
            // A second Close returns at once, so ComputedValue is computed once.
            if (Closing || Closed)
                return;

            Closing = true;

            // Only the filled part is copied, so a remainder of 2 bytes is hashed as 2 bytes, not
            // padded to BlockSize.
            if (CurrentBlockCounter > 0)
            {
                byte[] leftOverBuffer = new byte[CurrentBlockCounter];
                Array.Copy(CurrentBlock, 0, leftOverBuffer, 0, CurrentBlockCounter);
                QueueBlock(leftOverBuffer);
            }

            List<byte[]> result = new List<byte[]>();

            // Result blocks until each block hash is ready.
            foreach (Task<byte[]> computeTask in ComputeTasks)
                result.Add(computeTask.Result);

            foreach (HashStream subStream in SubStreams)
            {
                // Each child must be closed by its own caller; this waits until it is before
                // reading its value.
                subStream.WaitUntilClosed();
                result.Add(subStream.ComputedValue);
            }

            ComputedValue = HashController.Hash(ArrayUtilities.Concatenate(result.ToArray()));
            Closing = false;
            Closed = true;
        }

        public byte[] ComputedValue { get; private set; }

        /// <summary>
        /// Polls every millisecond until Close has finished.
        /// </summary>
        public void WaitUntilClosed()
        {
            while (!Closed)
                Thread.Sleep(1);
        }

        #endregion
    }
}
