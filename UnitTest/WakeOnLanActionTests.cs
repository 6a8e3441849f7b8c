using Microsoft.Extensions.DependencyInjection;
using MultiTenant.TestUtils;
using NSubstitute;
using NUnit.Framework;
using ProtectorNet.ACE.Actions.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CommonActors;
using ProtectorNet.ByteTools.Tests;
using System.Net.Sockets;
using ProtectorNet.Linking.Actions;
namespace UnitTest
{
}
