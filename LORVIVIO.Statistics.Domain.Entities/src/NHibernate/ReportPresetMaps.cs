using NHibernate.Mapping.ByCode;
using LORVIVIO.Statistics.Domain.Entities.Reports;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// Mapping of a report preset: its name and its parameter values, saved and deleted with it.
    /// </summary>
    public class ReportPresetMap : DomainEntityBaseMap<ReportPreset>
    {
        #region Constructor(s)
        public ReportPresetMap()
        {
            this.Property(x => x.Name);
            this.Bag(x => x.Parameters, m =>
            {
                m.Key(k => k.Column("Preset"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
        #endregion // Constructor(s)
    } // ReportPresetMap

    /// <summary>
    /// Mapping of one parameter value of a report preset.
    /// </summary>
    public class ReportPresetParameterMap : DomainEntityBaseMap<ReportPresetParameter>
    {
        #region Constructor(s)
        public ReportPresetParameterMap()
        {
            this.ManyToOne(x => x.Preset, m => m.Column("Preset"));
            this.Property(x => x.Key, m => m.Column("`Key`"));
            this.Property(x => x.Value);
        }
        #endregion // Constructor(s)
    } // ReportPresetParameterMap
} // LORVIVIO.Statistics.Domain.NHibernate namespace
