/// <summary>
/// Holds threshold values per level for TE, C2 and C1 counts, as unsigned 16-bit numbers.
/// </summary>
internal class MEASURE_DATA_SPEC
{
    public ushort teIntegrationMaxRed;
    public ushort tePeakRed;
    public ushort c2UncorrectableBytesRed;
    public ushort c2UncorrectableBytesOrangeMax;
    public ushort c2UncorrectableBytesOrangeMin;
    public ushort c1UncorrectableFramesNumGreen;
}
