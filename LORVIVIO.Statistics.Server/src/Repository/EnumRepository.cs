using System;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;

namespace LORVIVIO.Statistics.Server.Repository
{
    /// <summary>
    /// Stores the rows that stand for the values of one enum.
    /// </summary>
    public interface IEnumRepository<TEnum> : IRepository<EnumReference<TEnum>> where TEnum : struct
    {
        /// <summary>
        /// Gets the row of the given value, creating and saving it when there is none.
        /// </summary>
        EnumReference<TEnum> GetByValue(TEnum value);
    } // IEnumRepository<TEnum>

    /// <summary>
    /// Repository of the rows of one enum.
    /// </summary>
    public class EnumRepository<TEnum> : Repository<EnumReference<TEnum>>, IEnumRepository<TEnum> where TEnum : struct
    {
        #region Constructor(s)
        public EnumRepository(ISession session)
            : base(session)
        {
        }
        #endregion // Constructor(s)

        #region IEnumRepository<TEnum> Implementation
        public EnumReference<TEnum> GetByValue(TEnum value)
        {
            // Rows are matched by name, as GetEnumReferenceByValue does.
            EnumReference<TEnum> reference = this.FindFirst(
                DetachedCriteria.For<EnumReference<TEnum>>().Add(Restrictions.Eq("Name", value.ToString())));
            if (reference == null)
            {
                reference = new EnumReference<TEnum>() { Value = value, Name = value.ToString() };
                this.Save(reference);
            }

            return reference;
        }
        #endregion // IEnumRepository<TEnum> Implementation
    } // EnumRepository<TEnum>

    /// <summary>
    /// Repository of the clip dictionary stats.
    /// </summary>
    public class ClipDictionaryStatRepository : Repository<ClipDictionaryStat>
    {
        public ClipDictionaryStatRepository(ISession session)
            : base(session)
        {
        }
    } // ClipDictionaryStatRepository

    /// <summary>
    /// Repository of the cutscene stats.
    /// </summary>
    public class CutsceneStatRepository : Repository<CutsceneStat>
    {
        public CutsceneStatRepository(ISession session)
            : base(session)
        {
        }
    } // CutsceneStatRepository
} // LORVIVIO.Statistics.Server.Repository namespace
