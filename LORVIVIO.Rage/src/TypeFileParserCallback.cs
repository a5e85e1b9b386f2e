namespace LORVIVIO.Rage
{
    /// <summary>
    /// Loads one entity of a type file section; the tokenizer in cbData stands just after the
    /// entity's name.
    /// </summary>
    public delegate void ParserCallback(ref TypeFileCbData cbData);
} // LORVIVIO.Rage namespace
