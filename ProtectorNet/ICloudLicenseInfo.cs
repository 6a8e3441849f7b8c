using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Licensing.Cloud;
