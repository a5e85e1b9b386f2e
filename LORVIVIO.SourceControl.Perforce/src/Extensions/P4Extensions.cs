using System;
using System.Collections.Generic;
using System.Linq;
using P4API;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce.Extensions
{
    /// <summary>
    /// Perforce extension class
    /// </summary>
    public static class P4Extensions
    {
        /// <summary>
        /// Process-wide cache keyed only by branch spec name. Key is the changelist the next
        /// interchanges query starts from (0 means from the start); Value is the branch spec update
        /// time the cache last accepted.
        /// </summary>
        private static Dictionary<string, KeyValuePair<uint, DateTime>> InterchangesCache = new Dictionary<string, KeyValuePair<uint, DateTime>>();

        /// <summary>
        /// P4 - run 'changes' over the paths in chunks of the given size.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="paths"></param>
        /// <param name="chunkSize"></param>
        /// <returns></returns>
        public static IEnumerable<P4RecordSet> ChangesChunked(this P4 p4, IEnumerable<string> paths, int chunkSize)
        {
            ICollection<P4RecordSet> listOfMergeableChanges = new List<P4RecordSet>();
            // Each 'changes' call gets at most chunkSize paths; seven paths with chunkSize 3 give
            // three calls of 3, 3 and 1 paths.
            IEnumerable<IEnumerable<string>> chunkedChangelistQuery = paths.ToArray().AsChunks(chunkSize);
            foreach (IEnumerable<string> chunk in chunkedChangelistQuery)
            {
                P4RecordSet chunkRecordSet = p4.Run("changes", chunk.ToArray());
                // Chunks with no changes are dropped, so the result can hold fewer sets than
                // chunks and is empty for an empty path list.
                if (chunkRecordSet.Records.Count() > 0)
                {
                    listOfMergeableChanges.Add(chunkRecordSet);
                }
            }
            return listOfMergeableChanges;
        }

        /// <summary>
        /// Gets the modified time of a branch spec based on it's name.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="branchSpecName"></param>
        /// <returns></returns>
        public static DateTime GetBranchSpecModifiedTime(this P4 p4, string branchSpecName, bool updateCacheModifiedTime)
        {
            P4RecordSet recordSet = p4.Run("branches", "-t", "-e", branchSpecName);
            // Only a record carrying an "Update" field can give the time; without one the branch
            // cannot be cached and the method throws.
            P4Record targetRecord = recordSet.Records.Where(r => r.Fields.ContainsKey("Update")).FirstOrDefault();

            if (targetRecord == null)
            {
                throw new Exception(string.Format("Could not derive 'update time' for branch {0}", branchSpecName));
            }

            // Converted to UTC so it compares equal to the stored value on later calls.
            DateTime updateTime = RecordParser.GetDateTimeField(p4, targetRecord, "Update", DateTime.MinValue).ToUniversalTime();
            if (!InterchangesCache.ContainsKey(branchSpecName))
            {
                DateTime cacheModifiedTime = (updateCacheModifiedTime ? updateTime : DateTime.MinValue.ToUniversalTime());
                // A branch seen for the first time starts its counter at 0, so its whole history
                // is queried once.
                InterchangesCache[branchSpecName] = new KeyValuePair<uint, DateTime>(0, updateTime);
            }
            else if (InterchangesCache[branchSpecName].Value != updateTime)
            {
                // A changed spec update time resets the counter to 0 below. Without the flag the
                // old time is kept, so the mismatch, and with it the reset, recurs on every call
                // until a call passes true.
                DateTime cacheModifiedTime = (updateCacheModifiedTime ? updateTime : InterchangesCache[branchSpecName].Value);
                InterchangesCache[branchSpecName] = new KeyValuePair<uint, DateTime>(0, cacheModifiedTime);
            }

            return updateTime;
        }

        public static DateTime GetBranchSpecModifiedTimeFromCache(this P4 p4, string branchSpecName)
        {

            if (InterchangesCache.ContainsKey(branchSpecName))
            {
                return InterchangesCache[branchSpecName].Value;
            }
            else {
                // A branch never queried reports DateTime.MinValue rather than throwing.
                return DateTime.MinValue.ToUniversalTime();
            }

        }

        /// <summary>
        /// Creates a cached interchange query. The recordSet will be null if no results are found.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="branchSpecName"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="Known issue in Perforce library.")]
        public static P4RecordSet InterchangesCached(this P4 p4, IUniversalLog log, string branchSpecName, bool updateModifiedTime = false)
        {
            // Any failure, including the throw for a missing update time, is logged and returned
            // as null, the same as "nothing to merge".
            try
            {
                ///Derive time stamp
                DateTime updateTime = GetBranchSpecModifiedTime(p4, branchSpecName, updateModifiedTime);

                ///Preparing interchange parameter
                uint lastInterchangeChecked = InterchangesCache[branchSpecName].Key;
                DateTime storedModifiedTime = InterchangesCache[branchSpecName].Value;

                ///Retrieving latest changelist
                P4RecordSet latestLatestSubmittedChanges = p4.Run("changes", "-s", "submitted", "-m1");
                IEnumerable<uint> latestChange = (latestLatestSubmittedChanges.Records.Any()  ? latestLatestSubmittedChanges.Records.Select(r => uint.Parse(r.Fields["change"])) : new List<uint>());

                /*
                 * Check to see if the branch has a CL (#head) that is newer than the latest changelist. This can occur when changes were submitted
                 * with a timestamp that is for example 10 days older than the server's current time.
                 */
                if (!latestChange.Any())
                {
                    // With no submitted changelist on the server there is no bound to check, so
                    // the query runs from the counter and the cache is left unchanged.
                    return p4.Run("interchanges", "-b", branchSpecName, string.Format("//...@{0},#head", lastInterchangeChecked));
                }

                /**
                 * Locate this latest changelist. Assume that changelist references will increases, regardless of the commit
                 * time. This is due to the library not supporting converting the commit time to a CL reference.
                 */
                uint latestChangelist = latestChange.OrderBy(c => c).Last();
                // The counter is set to latest + 1 once a branch is found merged, so this returns
                // null until a newer change is submitted. Example: counter 1201 against latest
                // 1200 gives null; once 1201 exists the branch is queried again.
                if (lastInterchangeChecked > latestChangelist)
                {
                    return null;
                }
                else
                {
                    ///Locate the record set that contains the latest changes
                    P4RecordSet changelistQuery = p4.Run("interchanges", "-b", branchSpecName, string.Format("//...@{0},#head", lastInterchangeChecked));

                    ///Locate the interchange that has an active changelist that hasn't been checked.
                    uint lastClNumber = changelistQuery.Records.Select(r => uint.Parse(r.Fields["change"])).OrderBy(c => c).FirstOrDefault();
                    //Get the first one of the sequence, which is the latest cl that's been checked. Note, it may not be the one we are looking for, as we return
                    //latest changelists, which include changelists that has already been merged in.
                    if (lastClNumber == 0)
                    {
                        ///Branch hasn't updated, change the counter to reflect the latest change, we need to update our stored modified time
                        ///But we do not need to check this branch until we get a modified time newer than what's in the cache.
                        InterchangesCache[branchSpecName] = new KeyValuePair<uint, DateTime>(latestChangelist + 1, storedModifiedTime);

                        return null;
                    }
                    else
                    {
                        // Storing the lowest pending change rather than latest + 1 makes the next
                        // query start at it again, so it keeps being returned until it is merged.
                        InterchangesCache[branchSpecName] = new KeyValuePair<uint, DateTime>(lastClNumber, storedModifiedTime);
                        return changelistQuery;
                    }
                }
            }
            catch (Exception e)
            {
                log.ToolException(e, "Something went wrong when running InterchangesCached");
                return null;
            }
        }
    }
}
