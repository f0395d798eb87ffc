/*
 * Checks start-up: the environment variable set by the module initializer, and routing into the
 * shared layout with links to both pages.
 */
using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ZENBERA.Tools.Encryption.Components;

namespace ZENBERA.Tools.Encryption.Tests;

public class StartTests
{
    [Fact]
    public void ModuleInitializerPointsTheWindowsAppRuntimeAtTheAppDirectory()
    {
        // Runs the module constructor explicitly, so its initializers have run before the variable
        // is read.
        RuntimeHelpers.RunModuleConstructor(typeof(Program).Module.ModuleHandle);

        Assert.Equal(AppContext.BaseDirectory, Environment.GetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY"));
    }

    [Fact]
    public void RoutesOpenDecryptInTheLayoutThatLinksBothPages()
    {
        using var ctx = TestHost.Create("BOT.cer", TestHost.DownUrl(), TestHost.DownUrl());
        // Navigating before rendering Routes makes it open the decrypt page, whose PassKey and
        // file steps are then looked up.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("decrypt");

        var routes = ctx.Render<Routes>();

        Assert.Equal(["decrypt", "encryptandsign"], routes.FindAll("nav a").Select(a => a.GetAttribute("href")));
        Assert.NotNull(routes.Find("#accordionPassKey"));
        Assert.NotNull(routes.Find("#accordionProcessFiles"));
    }
}
