/*
 * Holds typed property values for host form elements. A generic base carries a property name and a
 * value of type T. Each subclass fixes T and reports a property type: dates map to RelativeDate,
 * long and float both map to RelativeNumeric, string maps to AbsoluteString and bool maps to
 * AbsoluteBool.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;

    public abstract class HostFormElementProperty<T> : IHostFormElementProperty
    {
        public HostFormElementPropertyName Name { get; set; }

        /// <summary>
        /// The base Type is a getter-only auto-property that is never assigned, so it yields the
        /// enum's default value unless a subclass overrides it.
        /// </summary>
        public virtual HostElementPropertyType Type { get; }

        public T Value { get; set; }
    }

    public class HostFormElementPropertyDate : HostFormElementProperty<DateTime>
    {
        public override HostElementPropertyType Type => HostElementPropertyType.RelativeDate;
    }

    public class HostFormElementPropertyNumeric : HostFormElementProperty<long>
    {
        public override HostElementPropertyType Type => HostElementPropertyType.RelativeNumeric;
    }

    /// <summary>
    /// Float shares RelativeNumeric with the long property, so Type alone cannot tell the two
    /// apart; the CLR type of Value does.
    /// </summary>
    public class HostFormElementPropertyFloat : HostFormElementProperty<float>
    {
        public override HostElementPropertyType Type => HostElementPropertyType.RelativeNumeric;
    }

    public class HostFormElementPropertyString : HostFormElementProperty<string>
    {
        public override HostElementPropertyType Type => HostElementPropertyType.AbsoluteString;
    }

    public class HostFormElementPropertyBool : HostFormElementProperty<bool>
    {
        public override HostElementPropertyType Type => HostElementPropertyType.AbsoluteBool;
    }
}
