using System.Collections.Generic;

namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// The result of one or more conditions: whether they hold and their messages for the user.
    /// </summary>
    public class ConditionResultValue
    {
        public bool Condition { get; set; }
        public List<string> Message { get; set; } = new List<string>();
        public ConditionType ConditionType { get; set; }
    }
}
