/*
 * Adds a direction, a value type and a pending set-point to a sampled channel. Assigning SetValue
 * raises Dirty, so other code can see that a new set-point waits and can clear the flag. Dirty and
 * SetValue stay out of XML.
 */
using System;
using System.Xml.Serialization;

namespace MelvaTia.PowerSimLib
{
    [Serializable()]
    public class Channel : SampleChannel
    {

        private PowerValueType type;
        private double setvalue;
        public Channel()
        {

        }

        /// <summary>
        /// A new channel counts as input until told otherwise.
        /// </summary>
        Directrion directrion = Directrion.input;
        object lockobj = new object();

        public Directrion Directrion
        {
            get { return directrion; }
            set { directrion = value; }
        }

        public PowerValueType PowerValueType
        {
            get { return type; }
            set { type = value; }
        }

        bool dirty = false;
        [XmlIgnore()]
        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }
        [XmlIgnore()]
        public double SetValue
        {
            get { return setvalue; }
            set { setvalue = value; Dirty = true; }
        }
    }
}
