using System;
using NLog;

namespace Brirotro.TelneVia.Custom
{
    /// <summary>
    /// Keeps Cryptshare activated while the attachments are larger than the threshold (in MB) that the server gives;
    /// a negative threshold (the default -1) switches the condition off.
    /// </summary>
    public class CloseConditionAttachmentSizeAboveThreshold : ICondition
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Func<double> _getAttachmentSizeInMB;
        private readonly double _thresholdInMB;
        private readonly string _message;

        public CloseConditionAttachmentSizeAboveThreshold(Func<double> getAttachmentSizeInMB, double thresholdInMB, string message)
        {
            _getAttachmentSizeInMB = getAttachmentSizeInMB;
            _thresholdInMB = thresholdInMB;
            _message = message;
        }

        public ConditionResultValue Evaluate()
        {
            var result = new ConditionResultValue { ConditionType = ConditionType.CantDeactivateCondition };
            double size = _getAttachmentSizeInMB();
            log.Debug($"Attachment size is {size} MB, threshold is {_thresholdInMB} MB.");
            if (_thresholdInMB >= 0 && size > _thresholdInMB)
            {
                result.Condition = true;
                result.Message.Add(_message);
            }
            return result;
        }
    }
}
