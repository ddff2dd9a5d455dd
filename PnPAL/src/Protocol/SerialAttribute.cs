/*
 * Five parameterless marker attributes with no members. Whatever they mean comes from code that
 * checks whether they are present. Without an AttributeUsage declaration they can be placed on any
 * target.
 */
using PnPAL.Physical;
using System;

namespace PnPAL.Protocol
{
    public class SerialAttribute : System.Attribute
    {
        public SerialAttribute()
        {
        }
    }
    public class SerialOverEthernetAttribute : System.Attribute
    {
        public SerialOverEthernetAttribute()
        {
        }
    }
    public class EthernetAttribute : System.Attribute
    {
        public EthernetAttribute()
        {
        }
    }
    public class DisabledAttribute : System.Attribute
    {
        public DisabledAttribute()
        {
        }
    }
    public class OptiViewAttribute : System.Attribute
    {
        public OptiViewAttribute()
        {
        }
    }
}
