/*
 * Reads web server settings from process environment variables; the other loaders just return
 * default option objects, and saving always throws NotSupportedException. LoadWebServer starts
 * from a default WebServerOptions and overwrites the provider, port and communication port only
 * when the matching variable exists and parses. A missing or malformed value keeps the default.
 * The variable names live as constants in DockerEnvironment.
 */
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Config.Common.Docker
{
	public class EnvironmentSettingsManager : ISettingsManager
	{
        /// <summary>
        /// Returns a default instance without reading any environment variable; the same holds for
        /// the next two loaders.
        /// </summary>
        public SchlageServerOptions LoadSchlageServer()
        {
	        return new SchlageServerOptions();
        }

        public RENBELIXServerOptions LoadRENBELIXServer()
        {
	        return new RENBELIXServerOptions();
        }

        public SystemManagerOptions LoadSystemManager()
        {
	        return new SystemManagerOptions();
        }

        public WebServerOptions LoadWebServer()
		{
			WebServerOptions settings = new WebServerOptions();
            DatabaseProviderType databaseProvider;
			// An unset variable yields null, so TryParse fails and the default provider stays. A
			// numeric string is also accepted by Enum.TryParse, even when no member has that
			// value.
			if (Enum.TryParse<DatabaseProviderType>(Environment.GetEnvironmentVariable(DockerEnvironment.DatabaseProvider), out databaseProvider))
				settings.DatabaseProvider = databaseProvider;
            if (int.TryParse(Environment.GetEnvironmentVariable(DockerEnvironment.WebServerPort), out var port))
                settings.Port = port;
            if (int.TryParse(Environment.GetEnvironmentVariable(DockerEnvironment.CommPort), out var commPort))
                settings.CommPort = commPort;
			// Unguarded, so an unset variable sets ConnectionString to null and replaces any
			// default.
			settings.ConnectionString = Environment.GetEnvironmentVariable(DockerEnvironment.ConnectionString);
			return settings;
		}

		/// <summary>
		/// Environment variables are not written back, so both Save overloads throw.
		/// </summary>
		public Task Save(WebServerOptions settings)
		{
			throw new NotSupportedException();
		}

        public Task Save(SystemManagerOptions settings)
        {
            throw new NotSupportedException();
        }
    }

    public static class DockerEnvironment
    {
        public const string DatabaseProvider = "DatabaseProvider";

        public const string ConnectionString = "ConnectionString";

        public const string WebServerPort = "WebServerPort";

        public const string SysManagerPort = "SysManagerPort";

        public const string CommPort = "CommPort";
    }
}
