/*
 * Holds a timer's minimum and maximum period, and names one-shot or periodic modes.
 */
namespace MelvaTia
{
   public struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }
    public enum TimerMode
    {
        OneShot,
        Periodic
    }
   
}
