/*
 * Identifiers for sample step grid entries, with implicit values 0 for StepNum_AllAbs to 6 for
 * Jump.
 */
namespace PAUIModule.DataGrid
{
    public enum enSampleStepGridID
    {
        StepNum_AllAbs,
        StepName,
        MeasMode,
        HPointNum_Abs,
        HPointCoordX,
        RefVal,
        Jump,
    }
}
