/// <summary>
/// One measured sample: radius, track, validity, measurements and the level SetData assigns.
/// </summary>
internal class S_RAW_DATA
{
    public double radius = new double();
    public byte trackNumber;
    public E_INSPEC_RESULT result;
    public bool isValid;
    public S_MEASURE_DATA measureData = new S_MEASURE_DATA();
}
