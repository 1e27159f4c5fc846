/*
 * Declares four enumerations naming SMU modes, measurement kinds, graph types and datalogger
 * inputs.
 */
namespace telvoTro.Globals
{
    /// <summary>
    /// With no explicit values, VFIX is 0, MPPT 1 and SYNC 2, so reordering members changes their
    /// numeric values.
    /// </summary>
    public enum SMUmode
    {
        VFIX,
        MPPT,
        SYNC
    }
    public enum MeasurementType
    {
        SingleIV,
        IV_TimeStudy_Async,
        IV_TimeStudy_Sync,
        MPP_TimeStudy
    }
    public enum GraphType
    {
        IvsV,
        JvsV,
        PvsV,
        logIvsV,
        PCEvsTime,
        VocVsTime,
        IscVsTime,
        JscVsTime,
        FFvsTime,
        MPPVvsTime,
        MPPIvsTime
    }
    public enum DataloggerType
    {
        PT100,
        TenVolt,
        OneVolt,
        TwentyMilliAmp
    }

}
