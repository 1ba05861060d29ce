using System;

namespace Microsoft.Extensions.Validation.Embedded;

/// <summary>
/// Relax accessibility of <see cref="ValidatableTypeAttribute" /> to match its usage here and be consistent with the
/// analogous embedded type in
/// https://github.com/dotnet/aspnetcore/blob/main/src/Validation/src/SourceGenerators/EmbeddedSources/ValidatableTypeAttribute.cs
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute : Attribute
{
}
