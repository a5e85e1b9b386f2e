namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// Marks an object that is exchanged between the statistics clients and server.
    /// </summary>
    public interface IDto
    {
    } // IDto
} // LORVIVIO.Statistics.Common.Dto namespace
