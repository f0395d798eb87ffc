// Stand-in for the MAUI start (MauiProgram.CreateMauiApp with a BlazorWebView), which can't be built
// on Linux: a Blazor Web App with interactive server rendering creates the same components and
// services and serves them to a browser on the URL given by --urls.
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui.Storage;
using Serilog;
using ZENBERA.Tools.Encryption.Components;
using ZENBERA.Tools.Encryption.Data.Interfaces;
using ZENBERA.Tools.Encryption.Libraries;
using ZENBERA.Tools.Encryption.Libraries.Interfaces;

Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's own files (blazor.web.js) when run from the build output.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
Program.AddServices(builder.Services, builder.Configuration);

var app = builder.Build();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules", "bootstrap", "dist")),
    RequestPath = "/lib/bootstrap"
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapGet("/", () => Results.Redirect("/decrypt"));
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program
{
    public static void AddServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<ShareVariables>();
        services.AddSingleton(configuration.Get<ConfigVariables>());
        services.AddSingleton<IDaInternetManager, DaInternetManager>();
        services.AddSingleton<IDaExtranetManager, DaExtranetManager>();
        services.AddSingleton<IFilePicker, ConsoleFilePicker>();
    }
}
