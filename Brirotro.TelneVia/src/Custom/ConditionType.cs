namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// What a condition prevents.
    /// </summary>
    public enum ConditionType
    {
        CantDeactivateCondition,
        CantActivateCondition
    }
}
