namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Type of the weather in the game.
    /// </summary>
    public enum WeatherType
    {
        Unknown
    } // WeatherType
} // LORVIVIO.Statistics.Common namespace
