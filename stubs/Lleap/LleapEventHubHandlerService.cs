// Stand-in for the host suite's telemetry library: a plain stand-in that lets SimStore run. Sends nothing.
using System.Reflection;
using System.Threading.Tasks;
using Laerdal.Events.Models.Enums;

namespace Lleap.EventHub.Handler.Services
{
    // Only here so that the namespace exists for SimStore's `using Lleap.EventHub.Handler.Services;`.
    internal static class ServicesNamespace { }
}

namespace Lleap.EventHub.Handler.Services.LleapEventHubHandler
{
    /// <summary>Application session telemetry. This stand-in has no network and completes at once.</summary>
    public class LleapEventHubHandlerService
    {
        private static readonly LleapEventHubHandlerService _instance = new LleapEventHubHandlerService();

        private LleapEventHubHandlerService() { }

        /// <summary>The one shared instance; the assembly argument is ignored.</summary>
        public static LleapEventHubHandlerService Instance(Assembly assembly) => _instance;

        public Task SendApplicationSessionStartEventAsync() => Task.FromResult(0);

        public Task SendApplicationSessionEndEventAsync(AppEndCause cause) => Task.FromResult(0);
    }
}
