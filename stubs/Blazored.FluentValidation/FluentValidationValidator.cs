// Stand-in for the Blazored.FluentValidation package, which no registry serves: only the members this program calls.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

/// <summary>
/// Placed inside an EditForm: runs a FluentValidation validator on the form's model and writes its
/// messages into the cascaded EditContext. The validator is the one given in <see cref="Validator"/>,
/// else the IValidator&lt;T&gt; registered for the model's type.
/// </summary>
public class FluentValidationValidator : ComponentBase, IDisposable
{
    private static readonly Regex IndexedSegment = new(@"^(?<name>[^\[]*)((\[(?<index>[^\]]+)\])*)$", RegexOptions.Compiled);

    private EditContext? _subscribedContext;
    private ValidationMessageStore? _messages;

    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;

    [Parameter] public IValidator? Validator { get; set; }

    protected override void OnParametersSet()
    {
        if (CurrentEditContext is null)
        {
            throw new InvalidOperationException(
                $"{nameof(FluentValidationValidator)} requires a cascading parameter of type {nameof(EditContext)}: place it inside an EditForm.");
        }

        if (ReferenceEquals(CurrentEditContext, _subscribedContext))
        {
            return;
        }

        Unsubscribe();
        _subscribedContext = CurrentEditContext;
        _messages = new ValidationMessageStore(CurrentEditContext);
        CurrentEditContext.OnValidationRequested += OnValidationRequested;
        CurrentEditContext.OnFieldChanged += OnFieldChanged;
    }

    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        var editContext = _subscribedContext!;
        var result = Validate(editContext.Model);

        _messages!.Clear();
        foreach (var failure in result.Errors)
        {
            _messages.Add(ToFieldIdentifier(editContext.Model, failure.PropertyName), failure.ErrorMessage);
        }

        editContext.NotifyValidationStateChanged();
    }

    private void OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        var editContext = _subscribedContext!;
        var field = e.FieldIdentifier;
        // In this stub a field change validates the whole model and keeps only that field's
        // messages. Blazored.FluentValidation instead validates just the changed property.
        var result = Validate(editContext.Model);

        _messages!.Clear(field);
        foreach (var failure in result.Errors)
        {
            if (ToFieldIdentifier(editContext.Model, failure.PropertyName).Equals(field))
            {
                _messages.Add(field, failure.ErrorMessage);
            }
        }

        editContext.NotifyValidationStateChanged();
    }

    private ValidationResult Validate(object model)
    {
        // This stub tries only the Validator parameter and validators registered in the service
        // provider, and throws when neither is found. Blazored.FluentValidation can also fall back
        // to scanning assemblies for a validator.
        var validator = Validator ?? FindRegisteredValidator(model.GetType())
            ?? throw new InvalidOperationException(
                $"No FluentValidation validator was given or registered for {model.GetType().FullName}.");

        return validator.Validate(new ValidationContext<object>(model));
    }

    private IValidator? FindRegisteredValidator(Type modelType)
    {
        for (var type = modelType; type is not null; type = type.BaseType)
        {
            if (ServiceProvider.GetService(typeof(IValidator<>).MakeGenericType(type)) is IValidator validator)
            {
                return validator;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns a FluentValidation property path such as "Site.Name" or "Items[2].Value" into the
    /// field of the object that holds the last member, which is what the inputs bind to.
    /// </summary>
    private static FieldIdentifier ToFieldIdentifier(object model, string propertyPath)
    {
        if (string.IsNullOrEmpty(propertyPath))
        {
            return new FieldIdentifier(model, string.Empty);
        }

        var segments = propertyPath.Split('.');
        object? owner = model;

        for (var i = 0; i < segments.Length - 1 && owner is not null; i++)
        {
            var match = IndexedSegment.Match(segments[i]);
            if (!match.Success)
            {
                return new FieldIdentifier(model, propertyPath);
            }

            owner = ReadMember(owner, match.Groups["name"].Value);
            foreach (Capture index in match.Groups["index"].Captures)
            {
                owner = ReadIndex(owner, index.Value);
            }
        }

        if (owner is null)
        {
            return new FieldIdentifier(model, propertyPath);
        }

        var last = IndexedSegment.Match(segments[^1]);
        if (last.Success && last.Groups["index"].Captures.Count > 0)
        {
            // A rule on a collection element ("Tags[1]") has no member name of its own: the
            // message belongs to the collection.
            return new FieldIdentifier(owner, last.Groups["name"].Value);
        }

        return new FieldIdentifier(owner, segments[^1]);
    }

    private static object? ReadMember(object owner, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return owner;
        }

        var type = owner.GetType();
        var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (property is not null)
        {
            return property.GetValue(owner);
        }

        return type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(owner);
    }

    private static object? ReadIndex(object? owner, string index)
    {
        switch (owner)
        {
            case null:
                return null;
            case IList list when int.TryParse(index, out var position):
                return position >= 0 && position < list.Count ? list[position] : null;
            case IDictionary dictionary:
                return dictionary.Contains(index) ? dictionary[index] : null;
            case IEnumerable enumerable when int.TryParse(index, out var position):
                return enumerable.Cast<object?>().Skip(position).FirstOrDefault();
            default:
                return null;
        }
    }

    private void Unsubscribe()
    {
        if (_subscribedContext is null)
        {
            return;
        }

        _subscribedContext.OnValidationRequested -= OnValidationRequested;
        _subscribedContext.OnFieldChanged -= OnFieldChanged;
        _messages?.Clear();
        _subscribedContext.NotifyValidationStateChanged();
        _subscribedContext = null;
    }

    public void Dispose()
    {
        Unsubscribe();
    }
}
