using System;

namespace Assets.Scripts.Others
{
    /// <summary>
    /// Counts milliseconds of real time from its creation or its last Reset.
    /// </summary>
    public class Timer
    {
        private readonly float _milliseconds;
        private DateTime _start;

        public Timer(float milliseconds)
        {
            _milliseconds = milliseconds;
            _start = DateTime.UtcNow;
        }

        public bool IsReady
        {
            get { return (DateTime.UtcNow - _start).TotalMilliseconds >= _milliseconds; }
        }

        public void Reset()
        {
            _start = DateTime.UtcNow;
        }

        public void ForceReady()
        {
            _start = DateTime.MinValue;
        }
    }
}
