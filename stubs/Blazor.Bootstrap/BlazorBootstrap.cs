// Stand-in for the Blazor.Bootstrap package, which no registry here serves. The client only calls
// AddBlazorBootstrap() and uses none of its components.
using Microsoft.Extensions.DependencyInjection;

namespace BlazorBootstrap;

public static class BlazorBootstrapServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorBootstrap(this IServiceCollection services) => services;
}
