namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Marks members whose values are single scalars; arrays of them are written as text.
    /// </summary>
    public interface IMemberScalar : IMember
    {
    } // IMemberScalar

} // LORVIVIO.Metadata.Parser namespace
