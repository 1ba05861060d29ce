/*
 * Declares an empty, sealed, internal marker attribute in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis
{
    using global::System;
    using global::System.ComponentModel;

    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
