/*
 * Holds a channel's latest reading and a queue of timestamped samples. Add records a reading both
 * ways. Values hands over everything queued since its last read and empties the queue, so each
 * sample reaches only one reader. Value and Add both ignore -1 as no reading. Of the public
 * properties here, only Name is written to XML.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelvaTia.PowerSimLib
{
    ///  采样通道
    [Serializable]
    public class SampleChannel
    {
        /// <summary>
        /// The concurrent queue lets the polling thread enqueue while another thread drains it. The
        /// lock in Values keeps two drains from splitting one batch between them.
        /// </summary>
        ConcurrentQueue<SamplePoint> _queue = new ConcurrentQueue<SamplePoint>();
        string name = "";

        double minvalue = 0;

        double maxvalue = 0;
       
        double revalue = 0;
        public String Name { get { return name; } set { name = value; } }

        /// 最小值
        [XmlIgnore()]
        public double MinValue { get { return minvalue; } set { minvalue = value; } }

        /// 最大值
        [XmlIgnore()] 
        public double MaxValue { get { return maxvalue; } set { maxvalue = value; } }

        /// 绑定值，值为-1时忽略
        [XmlIgnore()]
        public double Value { get { return revalue; } 
            set
            {
                if (value == -1) return;
                revalue = value;
            } 
        }

        /// 获取采样的值，并且把缓冲区的值清空
        [XmlIgnore()]
        public List<SamplePoint> Values
        {
            get
            {
                lock (_queue)
                {
                    List<SamplePoint> list = new List<SamplePoint>();
                    SamplePoint p;
                    while (_queue.TryDequeue(out p)) list.Add(p);
                    return list;
                }
            }
        }

        /// 添加采样值
        public void Add(double value)
        {
            // Rejects -1 here as well, so a failed read neither changes Value nor queues a sample.
            if (value == -1) return;
            this.Value = value;

            SamplePoint p = new SamplePoint();
            p.Time = DateTime.Now;
            p.Value = value;
            _queue.Enqueue(p);

        } 
    }
}
