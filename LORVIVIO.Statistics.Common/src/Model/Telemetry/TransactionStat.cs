/*
 * Transaction totals for one item or category, built as a tree: each stat holds an amount, a
 * count, a unique-gamer total and a list of child stats of the same type. A stat is identified
 * either by a hash plus a hash type, or by a name and friendly name, both inherited from the stat
 * base. Every constructor starts SubStats as an empty list, so children can be added straight
 * away.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class TransactionStat : StatBase
    {
        #region Enumerations

        /// <summary>
        /// Tells what kind of thing a hash refers to. None is the first member, so it is the
        /// default when no hash type is given.
        /// </summary>
        public enum TransactionHashType
        {
            None,
            ShopItem,
            Vehicle,
            Property,
            Weapon,
        }

        #endregion // Enumerations

        #region Properties

        [DataMember]
        public TransactionHashType HashType
        {
            get;
            set;
        }

        [DataMember]
        public Decimal Amount
        {
            get;
            set;
        }

        [DataMember]
        public Decimal Count
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 UniqueGamers
        {
            get;
            set;
        }

        [DataMember]
        public IList<TransactionStat> SubStats
        {
            get;
            set;
        }

        #endregion

        #region Constructor(s)

        public TransactionStat()
        {
            this.SubStats = new List<TransactionStat>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TransactionStat"/> class.
        /// </summary>
        public TransactionStat(UInt32 hash, TransactionHashType hashType)
            : base(hash)
        {
            this.SubStats = new List<TransactionStat>();
            this.HashType = hashType;
        }
        /// <summary>
        /// Initialises a new instance of the <see cref="TransactionStat"/> class.
        /// </summary>
        public TransactionStat(String name, String friendlyName)
            : base(name, friendlyName)
        {
            // HashType is left at its default, None, and Hash stays at zero.
            this.SubStats = new List<TransactionStat>();
        }

        // Convenience constructor for using purely SpendCategories and not other types.
        public TransactionStat(SpendCategory category)
            : base(category.ToString(), category.GetFriendlyNameValue())
        {
            // Name takes the category's enum ToString value, and FriendlyName takes its
            // friendly-name extension value.
            this.SubStats = new List<TransactionStat>();
        }

        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry 
