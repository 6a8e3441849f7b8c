using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Licensing.Cameras;
using ProtectorNet.Licensing.Cloud;
using ProtectorNet.Licensing.Cloud.BE_Related;
