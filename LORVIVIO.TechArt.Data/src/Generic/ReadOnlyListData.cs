namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Read-only view over a ListData; the source is locked on construction.
    /// </summary>
    public class ReadOnlyListData : ReadOnlyData, IListData
    {
        private ListData ListData { get; }

        public ReadOnlyListData(ListData listData)
            : base(listData)
        {
            listData.Lock();
            this.ListData = listData;
        }

        public virtual int Count
        {
            get { return this.ListData.Count; }
        }
    }
}
