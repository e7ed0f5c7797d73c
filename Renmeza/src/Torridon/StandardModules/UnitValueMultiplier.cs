namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// The unit a threshold value is given in: micro, milli or base units (A, W).
    /// </summary>
    public enum UnitValueMultiplier
    {
        MICRO,
        MILLI,
        BASE
    }
}
