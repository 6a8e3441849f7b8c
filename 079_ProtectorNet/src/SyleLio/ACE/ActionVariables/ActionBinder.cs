/*
 * Implements IActionBinder, keeping the service provider passed to its constructor.
 */
using System;
using ProtectorNet.ByteTools.Conversion;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.ActionVariables
{
    public class ActionBinder : IActionBinder
    {
        private readonly IServiceProvider _serviceProvider;

        public ActionBinder(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

    }
}
