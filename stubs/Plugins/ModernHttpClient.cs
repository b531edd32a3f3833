// Stands in for ModernHttpClient: the platform's HttpClientHandler, with a Timeout per request.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
	/// <summary>
	/// Sends through the managed HttpClientHandler, not ModernHttpClient's native platform network
	/// stack.
	/// </summary>
	public class NativeMessageHandler : HttpClientHandler
	{
		public TimeSpan? Timeout { get; set; }

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if (Timeout == null)
				return await base.SendAsync(request, cancellationToken);
			using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
			{
				cts.CancelAfter(Timeout.Value);
				return await base.SendAsync(request, cts.Token);
			}
		}
	}
}
