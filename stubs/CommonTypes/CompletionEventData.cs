// Replacement for IXVEVO.CommonTypes.CSI (not in this repository): the arguments of a step's completion event.
using System;

namespace IXVEVO.CommonTypes.CSI
{
    public class CompletionEventData : EventArgs
    {
        public CompletionEventData(StatusEventType eventType, ReturnStatusType status)
        {
            EventType = eventType;
            Status = status;
        }

        public StatusEventType EventType { get; private set; }
        public ReturnStatusType Status { get; set; }
    }
}
