/*
 * Declares three marker attributes for classes and structs, none of them inherited by derived
 * types. The plain and generic EnumValue forms each allow only one use per type.
 */
using System;

namespace Ixveto.Gen.EnumValues
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    public sealed class EnumValueAttribute : Attribute
    {
        public EnumValueAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    public sealed class EnumValueAttribute<TValue> : Attribute
    {
        public EnumValueAttribute()
        {
        }
    }

    /// <summary>
    /// Unlike the EnumValue forms, this attribute can be repeated on one type, and each use records
    /// one SourceType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class IncludeEnumValuesAttribute : Attribute
    {
        public Type SourceType { get; }

        public IncludeEnumValuesAttribute(Type sourceType)
        {
            SourceType = sourceType;
        }
    }
}
