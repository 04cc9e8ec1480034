// Stand-in for ASP.NET Core 6's WebApplicationBuilder, which no package for .NET Framework holds.
// The agent's start-up hook only reads its Services; a host that builds one hands in the collection.
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder
{
	public sealed class WebApplicationBuilder
	{
		public WebApplicationBuilder(IServiceCollection services)
		{
			Services = services;
		}

		public IServiceCollection Services { get; }
	}
}
