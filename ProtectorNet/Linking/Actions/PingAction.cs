/*
 * Checks whether a rule-supplied host answers a ping. The constructor creates the Address variable
 * and picks a ping sender factory: a registered IPingSenderFactory when one exists, otherwise the
 * built-in DefaultPingSenderFactory. At execution the address is resolved, a fresh sender is
 * created and its PingResult decides the outcome. A Success status returns a PingActionResult with
 * status and round-trip time, any other status returns an error naming the address and status, and
 * a PingException becomes an error carrying its cause.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;

namespace ProtectorNet.Linking.Actions;

using System.Collections.Generic;

[ActionCategory("Category_Network")]
[ActionDescription("Ping_Name", "Ping_Description")]
public class PingAction : ActionBase
{
    private readonly IPingSenderFactory pingSenderFactory;

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(1)]
    [SupportsBinding]
    [ActionDescription("Ping_Address_Name", "Ping_Address_Description")]
    [ActionPlaceHolder("Ping_Address_PlaceHolder")]
    public StringActionVariable Address { get; }

    public PingAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId, parameters)
    {
        Address             = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
        // GetService returns null when nothing is registered, which triggers the fallback instead
        // of failing construction.
        pingSenderFactory   =  serviceProvider.GetService<IPingSenderFactory>()
                            ?? new DefaultPingSenderFactory();

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    try
                    {
                        string      address = await Address.GetValue(context);
                        IPingSender sender  = pingSenderFactory.Create();
                        PingResult  result  = await sender.SendPingAsync(address);

                        // Only IPStatus.Success counts; statuses such as TimedOut or
                        // DestinationHostUnreachable reach the formatted error below.
                        if (result.Status == IPStatus.Success)
                        {
                            return ActionResult.Success(new PingActionResult
                                                        {
                                                            Status = result.Status,
                                                            RoundTripTime = result.RoundTripTime
                                                        });
                        }

                        // The address is resolved from the context a second time to build this
                        // message.
                        return ActionResult.Error(string.Format(Lang.Validation.PingFailure, await Address.GetValue(context), result.Status.ToString()));
                    }
                    catch (PingException ex)
                    {
                        // The inner exception, when present, is reported in place of the
                        // PingException wrapper; exceptions of other types are not caught here.
                        return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                    }
                };
    }

    public override bool SupportsFail => true;

    public override ActionExpense Expense => ActionExpense.CPU;

    public override bool SupportsTimeout => true;

    /// <summary>
    /// Library-neutral copy of a ping reply, so IPingSender implementations need not produce a
    /// PingReply.
    /// </summary>
    public class PingResult
    {
        public PingResult()
        {
        }

        public PingResult(IPStatus status, long rtt)
        {
            this.Status = status;
            this.RoundTripTime = rtt;
        }

        public long RoundTripTime { get; set; }

        public IPStatus Status { get; set; }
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
                // A new Ping is made for every call and sent with the library's default timeout;
                // RoundtripTime is in milliseconds.
                using Ping  pingSender = new Ping();
                PingReply   result     = await pingSender.SendPingAsync(address);
                return new PingResult(result.Status, result.RoundtripTime);
            }
        }
    }

    public interface IPingSender
    {
        Task<PingResult> SendPingAsync(string address);
    }

    public interface IPingSenderFactory
    {
        IPingSender Create();
    }
}
