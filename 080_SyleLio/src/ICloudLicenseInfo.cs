using Microsoft.Extensions.DependencyInjection;
using SyleLio.Licensing.Cameras;
using SyleLio.Licensing.Cloud;
using SyleLio.Licensing.Cloud.BE_Related;
