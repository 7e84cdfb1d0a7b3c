/*
 * Marker attribute with no data, allowed once per field and inherited by subclasses.
 */
using System;

namespace EvteLio.Tx.Serialization
{
	[AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class CustomSerializedAttribute : Attribute
    {
        public CustomSerializedAttribute()
        { }
    }
}
