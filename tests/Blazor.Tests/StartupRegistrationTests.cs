/*
 * Checks the desktop app's startup wiring against the UI components. BuildAppServices runs
 * Program's own registrations into a fresh Photino builder. The first test resolves every [Inject]
 * property of every routed page, the layout and the login box from a scope of that container, and
 * gathers all the failures into one message. The layout tests render MainLayout in a bUnit context
 * with a small set of services added by hand. They check its body, its nav links and its toast
 * host, and then check that disposing the rendered components unhooks the toast's event handler.
 */
using System.Reflection;
using Blazor.Services.View.Events;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.LinuxDesktop;
using Blazor.UI.RCL.Components.Authentication;
using Blazor.UI.RCL.Components.Layout;
using Blazor.UI.RCL.Services;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Photino.Blazor;
using Shared.Model.Common;

namespace Blazor.Tests;

/// <summary>
/// The desktop app's start: its service container, built from Program's own registrations, must
/// supply every service that the pages and the layout inject (a missing registration otherwise
/// shows only when the page opens), and the layout must lead to every page.
/// </summary>
public class StartupRegistrationTests
{
    /// <summary>
    /// Builds the container through the same Program.AddServices call the app uses, so a
    /// registration removed there makes these tests fail too. Each test disposes the provider it
    /// gets.
    /// </summary>
    private static ServiceProvider BuildAppServices()
    {
        var appBuilder = PhotinoBlazorAppBuilder.CreateDefault([]);
        Program.AddServices(appBuilder, Program.BuildConfiguration());
        // The window is left out: it needs the native library and a display, and no page injects it.
        return appBuilder.Services.BuildServiceProvider();
    }

    private static IEnumerable<Type> RoutedPages() =>
        typeof(MainLayout).Assembly.GetTypes()
            .Where(type => !type.IsAbstract && typeof(IComponent).IsAssignableFrom(type))
            .Where(type => type.GetCustomAttributes<RouteAttribute>().Any());

    private static IEnumerable<PropertyInfo> InjectedProperties(Type component)
    {
        // Walks from the component up through its base classes and stops before object.
        // DeclaredOnly makes each level return only its own properties, and this is how private
        // [Inject] properties declared on a base class are reached; GetProperties on the derived
        // type alone does not return them.
        for (var type = component; type is not null && type != typeof(object); type = type.BaseType)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (property.GetCustomAttribute<InjectAttribute>() is not null)
                {
                    yield return property;
                }
            }
        }
    }

    [Fact]
    public async Task EveryPageAndTheLayoutGetTheirInjectedServicesFromTheAppContainer()
    {
        // Some services (the SignalR ones) can only be disposed asynchronously.
        await using var services = BuildAppServices();
        // Services come from a scope, as they do for a rendered component, and the asynchronous
        // disposal releases any scoped services that were created.
        await using var scope = services.CreateAsyncScope();
        // LoginDisplay has no route, so RoutedPages would not list it; it is added by hand next to
        // the layout.
        var components = RoutedPages().Append(typeof(MainLayout)).Append(typeof(LoginDisplay)).ToList();
        // Guards against a scan that finds no pages, which would let the loop below pass with
        // nothing checked.
        Assert.Contains(components, type => type.GetCustomAttributes<RouteAttribute>().Any(route => route.Template == "/"));

        // Failures are collected instead of thrown at once, so a single run names every service
        // that is missing.
        var failures = new List<string>();
        foreach (var component in components)
        {
            foreach (var property in InjectedProperties(component))
            {
                // A non-null Key marks a keyed injection, which has to be resolved as a keyed
                // service of the same type.
                var key = property.GetCustomAttribute<InjectAttribute>()!.Key;
                try
                {
                    _ = key is null
                        ? scope.ServiceProvider.GetRequiredService(property.PropertyType)
                        : scope.ServiceProvider.GetRequiredKeyedService(property.PropertyType, key);
                }
                catch (Exception ex)
                {
                    // GetBaseException reports the innermost exception, so a failure raised while
                    // a dependency is being built shows that dependency's own message.
                    failures.Add($"{component.FullName}.{property.Name} ({property.PropertyType}): {ex.GetBaseException().Message}");
                }
            }
        }

        Assert.True(failures.Count == 0, "Services the app container cannot give:\n" + string.Join("\n", failures));
    }

    [Fact]
    public async Task TheSessionLoadsTheNightOfADateAtItsObservatoryThroughTheAppsAstronomyService()
    {
        await using var services = BuildAppServices();
        var session = services.GetRequiredService<Blazor.Model.SessionData.SessionData>();
        session.SelectedObservatory = new Shared.Model.DTO.Settings.ObservatoryDto { Name = "Greenwich", Latitude = 51.48, Longitude = 0, Timezone = "Europe/London" };

        await session.UpdateAstronomicalDataAsync(new DateTime(2026, 1, 10));

        // The update is awaited, so the data must be present already, without waiting for any
        // render.
        Assert.NotNull(session.CurrentAstronomicalData);
        // Taking .Date drops the time of day, so the check holds whatever hour the returned data
        // is stamped with.
        Assert.Equal(new DateTime(2026, 1, 10), session.CurrentAstronomicalData!.Date.Date);
    }

    /// <summary>The layout, signed out, with a page as its body.</summary>
    private static IRenderedComponent<MainLayout> RenderLayout(BunitContext context)
    {
        // Registers only what the layout needs for these tests: localization, the sidebar state
        // and the notification service. LoginDisplay is replaced by a stub so its own dependencies
        // are not needed, and AddAuthorization adds bUnit's test authorization.
        context.Services.AddLocalization();
        context.Services.AddSingleton<ISidebarStateService, SidebarStateService>();
        context.Services.AddScoped<INotificationEventService, NotificationEventService>();
        context.ComponentFactories.AddStub<LoginDisplay>();
        context.AddAuthorization();
        // The body is a marked paragraph, so the tests can find where the layout places its page.
        return context.Render<MainLayout>(parameters => parameters
            .Add(p => p.Body, (RenderFragment)(builder => builder.AddMarkupContent(0, "<p id=\"page\">page</p>"))));
    }

    [Fact]
    public void TheLayoutShowsThePageAndTheUserBoxAndLinksEveryPageThatNeedsNoRouteValue()
    {
        using var context = new BunitContext();
        var layout = RenderLayout(context);

        Assert.NotNull(layout.Find("main #page"));
        Assert.True(layout.HasComponent<Stub<LoginDisplay>>());
        // Nav hrefs are relative, so a slash is put in front of each one to compare it with the
        // route templates. For example, an href of target-lists becomes /target-lists, which is
        // the route of the target lists page. The comparison ignores case.
        var links = layout.FindAll("nav a").Select(a => "/" + a.GetAttribute("href")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Templates that contain a brace need a route value and cannot be linked as they stand, so
        // they are skipped. Every other template must appear among the links.
        var unlinked = RoutedPages()
            .SelectMany(page => page.GetCustomAttributes<RouteAttribute>())
            .Select(route => route.Template)
            .Where(template => !template.Contains('{') && !links.Contains(template))
            .ToList();
        Assert.True(unlinked.Count == 0, "Pages without a link in the layout: " + string.Join(", ", unlinked));
    }

    [Fact]
    public void AToastRaisedThroughTheNotificationServiceShowsInTheLayoutsToastHost()
    {
        using var context = new BunitContext();
        var layout = RenderLayout(context);

        // Both the layout and this call get the service from the same context provider, so the
        // toast raised here goes to the instance the layout subscribed to.
        context.Services.GetRequiredService<INotificationEventService>().ShowToast(EToastType.Warning, "The selected folder does not exist.", "Image Import");

        Assert.NotNull(layout.Find("#x-toast-target"));
        // The toast reaches the markup through a later render, so the check is retried until it
        // passes or the wait times out. The warning type shows up as the --warning card modifier.
        layout.WaitForAssertion(() => Assert.Equal("The selected folder does not exist.", layout.Find(".am-toast-host .am-toast-card--warning .am-toast-card__message").TextContent));
    }

    [Fact]
    public async Task AComponentRemovedByTheRendererRunsItsDisposeAndLeavesTheEventsItSubscribedTo()
    {
        using var context = new BunitContext();
        RenderLayout(context);
        var notifications = context.Services.GetRequiredService<INotificationEventService>();
        // OnShow is a field-like event, so its delegate is kept in a private field of the same
        // name. Reading that field tells whether any handler is still attached.
        var onShow = typeof(NotificationEventService).GetField(nameof(NotificationEventService.OnShow), BindingFlags.Instance | BindingFlags.NonPublic)!;
        // A non-null delegate shows that some component subscribed while the layout was rendering.
        Assert.NotNull(onShow.GetValue(notifications));

        // Removes every rendered component, which runs their Dispose methods.
        await context.DisposeComponentsAsync();

        // ToastMessage's Dispose took its handler off OnShow.
        Assert.Null(onShow.GetValue(notifications));
    }
}
