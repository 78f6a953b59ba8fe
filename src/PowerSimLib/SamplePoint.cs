/*
 * Pairs a sampled value with the moment it was taken; being a struct, it is copied wherever it is
 * passed or stored.
 */
using System;

namespace MelvaTia.PowerSimLib
{
    /// 采样点
    public struct SamplePoint
    {
        #region 属性
        DateTime time;

        /// 时间
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        /// 值
        double value;
        public double Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
        #endregion
    }
}
