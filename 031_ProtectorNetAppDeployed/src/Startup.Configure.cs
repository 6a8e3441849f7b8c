/*
 * The web server's services and request pipeline: MVC with the controllers of the library and of
 * this program, and the parts that register themselves through their AddX extensions.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Hikvision;
using ProtectorNet.Cameras.Valerus;
using ProtectorNet.Intercoms.Abstract;

namespace ProtectorNet.App.Deployed
{
    public partial class Startup
    {
        private readonly IConfiguration _config;

        public Startup(IConfiguration config)
        {
            _config = config;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers()
                .AddApplicationPart(typeof(IntercomModelManager).Assembly)
                .AddNewtonsoftJson();

            services.Configure<IntercomOptions>(_config.GetSection(IntercomOptions.Section));
            var intercomModels = services.AddIntercomIntegration();
            services.AddBasIPIntercomIntegration(intercomModels)
                .AddAkuvoxIntercomIntegration(intercomModels);

            services.AddValerusIntegration()
                .AddHikvisionIntegration();
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
