namespace app2.contextContr
{
    /// <summary>
    /// Screen the main window shows; the InsideMeasure_* states are the screens shown during a reading.
    /// </summary>
    public enum StateScreen
    {
        NotDownloaded,
        Error,
        Downloaded,
        Filter,
        StreetNames,
        StreetNumbers,
        FlatNumbers,
        MeasureDevices,
        MeasureMain,
        MeasureDetail,
        InsideMeasure_dev,
        InsideMeasure_mainVal,
        InsideMeasure_detail
    }
}
