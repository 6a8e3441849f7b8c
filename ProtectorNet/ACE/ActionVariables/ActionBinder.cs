/*
 * Implements IActionBinder by keeping the service provider passed to its constructor in a
 * read-only field.
 */
using System;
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
