/*
 * Minimal web startup that binds the ServerOptions configuration section into a RENBELIXServerOptions
 * instance, registers that instance as a singleton and adds only routing to the request pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;
using System.Text.Json;

namespace App.RENBELIXServer
{
    public class Startup
    {
        private readonly IConfiguration _config;

        public Startup(IConfiguration config)
        {
            _config = config;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            RENBELIXServerOptions options = new RENBELIXServerOptions();
            // If the section is missing, the instance keeps its default property values.
            _config.Bind("ServerOptions", options);

            services.AddSingleton<RENBELIXServerOptions>(options);

            
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseRouting();
        }

        
    }
}
