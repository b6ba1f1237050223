// Stand-in for the service scopes MAUI's Windows build gives its application and window
// MauiContexts (MakeApplicationScope / MakeWindowScope): the app's services plus what the platform
// adds on top — the handlers for this host, the platform window, the animation manager, and the
// keyed dialog services MAUI's AlertManager looks up.
using Microsoft.Maui.Hosting;

namespace KidsSafeDesktop.Stubs;

public sealed class HostServices : IServiceProvider, IKeyedServiceProvider
{
    private readonly IServiceProvider _inner;
    private readonly Dictionary<Type, object> _own = new();
    private readonly Dictionary<string, object> _keyed = new();

    public HostServices(IServiceProvider inner) => _inner = inner;

    public void Add<T>(T instance) where T : class => _own[typeof(T)] = instance;

    public void AddKeyed<T>(string key, T instance) where T : class => _keyed[key] = instance;

    public object? GetService(Type serviceType) =>
        _own.TryGetValue(serviceType, out var own) ? own : _inner.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey)
    {
        if (serviceKey is string key && _keyed.TryGetValue(key, out var own) && serviceType.IsInstanceOfType(own))
        {
            return own;
        }
        return (_inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
    }

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"No keyed service {serviceType} for {serviceKey}.");
}

/// <summary>Every element gets this host's handler: the application, the window, or a view.</summary>
public sealed class HostHandlersFactory : IMauiHandlersFactory
{
    private readonly IMauiHandlersFactory _registered;

    public HostHandlersFactory(IMauiHandlersFactory registered) => _registered = registered;

    public IElementHandler? GetHandler(Type type)
    {
        if (typeof(IApplication).IsAssignableFrom(type)) return new HostApplicationHandler();
        if (typeof(IWindow).IsAssignableFrom(type)) return new HostWindowHandler();
        if (typeof(IView).IsAssignableFrom(type)) return new HostViewHandler();
        return null;
    }

    public IElementHandler? GetHandler<T>() where T : IElement => GetHandler(typeof(T));

    public Type? GetHandlerType(Type iview) => GetHandler(iview)?.GetType();

    public IMauiHandlersCollection GetCollection() => _registered.GetCollection();

    public object? GetService(Type serviceType) => _registered.GetService(serviceType);
}
