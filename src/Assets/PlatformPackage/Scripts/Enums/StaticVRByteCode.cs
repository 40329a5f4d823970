/*
 * Command byte values; START_DATAFLOW and KEEP_AWAKEN share 17, so converting 17 back to a name
 * yields only one of them.
 */
namespace LorreNix.PlatformPackage
{
    public enum StaticVRByteCode
    {
        GET_NAME = 8,
        STOP_DATAFLOW = 16,
        START_DATAFLOW = 17,
        KEEP_AWAKEN = 17,
        SET_FREQUENCY_75HZ = 70,
        START_SOLVIRA_PROTOCOL = 86
    }
}
