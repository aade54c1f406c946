// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): the arguments of a status event.
using System;

namespace IXVEVO.CommonTypes.CSI
{
    public class StatusEventData : EventArgs
    {
        public StatusEventData(StatusEventType eventType, string text, ReturnStatusType currentStatus, bool isError, string detail, string itemName, int stepNumber, int progress, int progressMax)
        {
            EventType = eventType;
            Text = text;
            CurrentStatus = currentStatus;
            IsError = isError;
            Detail = detail;
            ItemName = itemName;
            StepNumber = stepNumber;
            Progress = progress;
            ProgressMax = progressMax;
        }

        public StatusEventType EventType { get; private set; }
        public string Text { get; private set; }
        public ReturnStatusType CurrentStatus { get; private set; }
        public bool IsError { get; private set; }
        public string Detail { get; private set; }
        public string ItemName { get; private set; }
        public int StepNumber { get; private set; }
        public int Progress { get; private set; }
        public int ProgressMax { get; private set; }
    }
}
