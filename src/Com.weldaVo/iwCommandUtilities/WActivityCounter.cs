using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Reports to the agent how many of an activity's items are done, once it is activated.
    /// </summary>
    public class WActivityCounter
    {
        private readonly WIPCActivityType _activityType;
        private readonly int _total;
        private int _count;
        private bool _active;

        public WActivityCounter(WIPCActivityType activityType, int total)
        {
            _activityType = activityType;
            _total = total;
        }

        /// <summary>
        /// Starts reporting; with reportNow the agent hears "0 of total" at once.
        /// </summary>
        public void Activate(bool reportNow = false)
        {
            _active = true;
            if (reportNow)
            {
                Report();
            }
        }

        /// <summary>
        /// One more item is done (never more than the total).
        /// </summary>
        public void Count()
        {
            if (_active && _count < _total)
            {
                _count++;
                Report();
            }
        }

        /// <summary>
        /// All items count as done, however many were counted.
        /// </summary>
        public void CountToEnd()
        {
            if (_active && _count < _total)
            {
                _count = _total;
                Report();
            }
        }

        private void Report()
        {
            WAgentCommunicator.Send(new WIPCActivityProgress { ActivityType = _activityType, Count = _count, Total = _total });
        }
    }
}
