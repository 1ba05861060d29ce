// ReSharper disable once CheckNamespace
// ReSharper disable once ConvertToFileScopedNamespace
// ReSharper disable once ConvertToPrimaryConstructor

namespace Microsoft.Extensions.Validation.Embedded;

/// <summary>
/// Attribute to mark a specific type as validatable.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute : Attribute;
