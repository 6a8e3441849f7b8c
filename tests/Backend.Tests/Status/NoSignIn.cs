using Microsoft.AspNetCore.Authentication;

namespace Backend.Tests.Status
{
    /// <summary>
    /// Stands for a sign-in scheme the controllers name that the web server does not register yet
    /// (the API keys, "apikey" and "odysseykey"): it signs nobody in, so the cookie decides.
    /// </summary>
    public class NoSignIn : IAuthenticationHandler
    {
        public Task InitializeAsync(AuthenticationScheme scheme, Microsoft.AspNetCore.Http.HttpContext context) => Task.CompletedTask;
        public Task<AuthenticateResult> AuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());
        public Task ChallengeAsync(AuthenticationProperties? properties) => Task.CompletedTask;
        public Task ForbidAsync(AuthenticationProperties? properties) => Task.CompletedTask;
    }
}
