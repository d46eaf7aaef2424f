// Stands in for the analytics SDK's Analysis: a report is written to the log.
using UnityEngine;

public static class Analysis
{
    public static void ReportShow()
    {
        Debug.Log("Analysis.ReportShow");
    }
}
