/*
 * An immutable pair of a progress value and a message, set only through the constructor.
 */
namespace LORVIVIO.TechArt
{
    public struct ProgressInfo
    {
        public float Value { get; }
        public string Message { get; }

        public ProgressInfo(float value, string message)
        {
            this.Value = value;
            this.Message = message;
        }
    }
}
