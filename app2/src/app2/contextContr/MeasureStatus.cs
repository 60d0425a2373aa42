namespace app2.contextContr
{
    /// <summary>
    /// Reading status of a device. The values are stored in saved state. Statuses below Exported
    /// are read ones, statuses above it are not read yet.
    /// </summary>
    public enum MeasureStatus
    {
        Ok = 0,
        ChangedRF = 1,
        ErrValueOK = 2,
        ErrUserManipValueOK = 3,
        Manual = 4,
        Exported = 5,
        Attempted = 6,
        NotCompleted = 7,
        Error_AddrId = 8,
        Error_RfAddr = 9,
        ServiceCmdOK = 10,
        Error_conn = 11,
        Error_signal = 12,
        Error_usr = 13,
        Error_dev = 14,
        NotMeasured = 15,
        NotDefined = 16
    }
}
