/*
 * Implements IActionBinder, keeping the service provider passed to its constructor.
 */
using System;
using SyleLio.ByteTools.Conversion;
using SyleLio.ACE.Abstract;

namespace SyleLio.ACE.ActionVariables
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
