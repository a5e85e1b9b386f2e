/*
 * Wraps double.TryParse, which uses the current culture, so "1,5" may parse differently by locale.
 * Parse returns defaultValue, 0 unless given, when parsing fails.
 */
namespace LORVIVIO.TechArt.Utilities
{
    public class DoubleUtilities
    {
        #region Static Controller Methods
        
        public static bool CanParse(string stringToTest)
        {
            return double.TryParse(stringToTest, out _);
        }
        
        public static double Parse(string stringToParse, double defaultValue = default(double))
        {
            if (double.TryParse(stringToParse, out double value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        #endregion // Static Controller Methods
    }
}
