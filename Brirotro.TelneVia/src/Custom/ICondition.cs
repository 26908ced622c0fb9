namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// A condition that keeps Cryptshare activated or deactivated for a mail.
    /// </summary>
    public interface ICondition
    {
        ConditionResultValue Evaluate();
    }
}
