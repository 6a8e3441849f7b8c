/*
 * Sends one ICMP echo to an address that may be bound from the action context, and reports the
 * status and round-trip time. The constructor builds the Address variable, takes a ping sender
 * factory from the service provider or falls back to the default one, and then parses the
 * parameters. Each run validates the parameters and resolves the address. It sends one ping
 * through a freshly created sender and turns the reply into a success or a formatted failure, or
 * into an error when the ping itself throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Network")]
    [ActionDescription("Ping_Name", "Ping_Description")]
    public class PingAction : ActionBase, IAction
    {
        /// <summary>
        /// Comes from the service provider when one is registered, which lets a registration
        /// replace the real network call; otherwise the default factory is used.
        /// </summary>
        private readonly IPingSenderFactory pingSenderFactory;

        /// <summary>
        /// Carries only the reply fields the action uses, so a sender other than Ping can produce
        /// it.
        /// </summary>
        public class PingResult
        {
            public PingResult() { }

            public PingResult(IPStatus status, long rtt)
            {
                Status = status;
                RoundTripTime = rtt;
            }

            public long RoundTripTime { get; set; }
            public IPStatus Status { get; set; }
        }

        public PingAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Address = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            // GetService returns null when nothing is registered, and the null-coalescing fallback
            // then supplies DefaultPingSenderFactory.
            pingSenderFactory = serviceProvider.GetService<IPingSenderFactory>() ?? new DefaultPingSenderFactory();

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);
                try
                {
                    var address = await Address.GetValue(context);

                    var sender = pingSenderFactory.Create();
                    PingResult result = await sender.SendPingAsync(address);

                    // Only Success counts; every other status, such as TimedOut, becomes an error.
                    if (result.Status == IPStatus.Success)
                        return ActionResult.Success(new PingActionResult
                        {
                            Status = result.Status,
                            RoundTripTime = result.RoundTripTime
                        });
                    else
                    {
                        // The localized text is formatted with the address as argument 0 and the
                        // status name as argument 1, for example TimedOut.
                        var message = Lang.Validation.PingFailure;
                        var failedAddress = await Address.GetValue(context);
                        return ActionResult.Error(String.Format(message, failedAddress, result.Status.ToString()));
                    }
                }
                catch (PingException ex)
                {
                    // Reports the wrapped cause when the PingException carries one, otherwise the
                    // exception itself; exceptions of other types are not caught here.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            });
        }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(1)]
        [ActionDescription("Ping_Address_Name", "Ping_Address_Description")]
        [ActionPlaceHolder("Ping_Address_PlaceHolder")]
        public StringActionVariable Address { get; }

        public interface IPingSender
        {
            Task<PingResult> SendPingAsync(string address);
        }

        public interface IPingSenderFactory
        {
            IPingSender Create();
        }

        public class DefaultPingSenderFactory : IPingSenderFactory
        {
            public IPingSender Create()
            {
                return new PingSender();
            }

            public class PingSender : IPingSender
            {
                public async Task<PingResult> SendPingAsync(string address)
                {
                    // A new Ping is created for each call and disposed when the method returns, so
                    // no instance is shared between runs.
                    using var pingSender = new Ping();
                    var result = await pingSender.SendPingAsync(address);

                    // The reply's RoundtripTime is in milliseconds.
                    return new PingResult(result.Status, result.RoundtripTime);
                }
            }
        }

        public override bool SupportsFail => true;

		public override ActionExpense Expense => ActionExpense.MEDIUM;

        public override bool SupportsTimeout => true;
    }

    /// <summary>
    /// Success payload handed to ActionResult.Success, filled from the status and round-trip time
    /// of the PingResult.
    /// </summary>
    public class PingActionResult : IActionResult
    {
        public IPStatus Status { get; set; }
        public long RoundTripTime { get; set; }
    }
}
