/*
 * FluentValidation rules for two settings DTOs: path placeholder definitions and sub-path
 * elements. Each validator sets up all its rules in its constructor, and running it on a DTO
 * returns every failed rule's message.
 */
using System.IO;
using System.Linq;
using FluentValidation;
using Shared.Model.DTO.Settings;

namespace Shared.Services.Validations.Model.Settings;

public class PathPlaceholderValidator : AbstractValidator<PathPlaceholderDto>
{
    public PathPlaceholderValidator()
    {
        RuleFor(x => x.UniqueName)
            .NotEmpty().WithMessage("Unique name is required")
            .MaximumLength(100).WithMessage("Unique name cannot exceed 100 characters")
            .Matches(@"^\{[a-zA-Z0-9_]+\}$").WithMessage("Unique name must be in the format {placeholder}");

        RuleFor(x => x.DisplayName)
            .NotEmpty().WithMessage("Display name is required")
            .MaximumLength(100).WithMessage("Display name cannot exceed 100 characters");

        RuleFor(x => x.ExampleValue)
            .NotEmpty().WithMessage("Example value is required")
            .MaximumLength(100).WithMessage("Example value cannot exceed 100 characters");
    }
}

public class SubPathElementValidator : AbstractValidator<SubPathElementDto>
{
    public SubPathElementValidator()
    {
        RuleFor(x => x.PathSegment)
            .NotEmpty().WithMessage("Path segment is required")
            .MaximumLength(255).WithMessage("Path segment cannot exceed 255 characters")
            .Must(BeValidPathSegment).WithMessage("Path segment contains invalid characters");

        RuleFor(x => x.Order)
            .GreaterThanOrEqualTo(0).WithMessage("Order must be a non-negative number");

        RuleFor(x => x.WorkingDirectoryId)
            .NotEmpty().WithMessage("Working directory ID is required");
    }

    /// <summary>
    /// Null or empty returns true, so that case is reported only by NotEmpty, not also as "invalid
    /// characters".
    /// </summary>
    private bool BeValidPathSegment(string pathSegment)
    {
        // Basic path validation
        if (string.IsNullOrEmpty(pathSegment))
            return true;

        // Check for invalid characters in paths
        var invalidChars = Path.GetInvalidPathChars();
        // The check uses the platform's invalid path characters, which do not include directory
        // separators, so "a/b" passes.
        return !pathSegment.Any(c => invalidChars.Contains(c));
    }
}
