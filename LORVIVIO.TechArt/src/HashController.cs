/*
 * Computes hashes with a pool of reusable HashAlgorithm instances, creating a new one through the
 * supplied factory only when the pool is empty. Hash takes an instance under a lock on the pool,
 * hashes outside the lock, and then pushes the instance back, so concurrent callers never share
 * one instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LORVIVIO.TechArt
{
    public class HashController
    {
        #region Properties

        private Func<HashAlgorithm> HashAlgorithmCreateFunc { get; }
        
        private Stack<HashAlgorithm> Pool { get; } = new Stack<HashAlgorithm>();

        #endregion

        #region Constructors

        public HashController(Func<HashAlgorithm> hashAlgorithmCreateFunc)
        {
            HashAlgorithmCreateFunc = hashAlgorithmCreateFunc;
        }

        #endregion

        #region Public Functions

        public byte[] Hash(byte[] buffer)
        {
            HashAlgorithm hashAlgorithm = Obtain();
            byte[] result = hashAlgorithm.ComputeHash(buffer);
            Release(hashAlgorithm);
            return result;
        }

        #endregion

        #region Private Functions

        private HashAlgorithm Obtain()
        {
            lock (Pool)
            {
                // Instances are created only when none are free and are pushed back after each
                // use, so the pool grows only to the peak number of Hash calls running at once.
                return Pool.Count == 0 
                    ? HashAlgorithmCreateFunc() 
                    : Pool.Pop();
            }
        }

        private void Release(HashAlgorithm hashAlgorithm)
        {
            lock (Pool)
                Pool.Push(hashAlgorithm);
        }

        #endregion
    }
}
