// Stand-in for the HttpBatchHandler package (not served by any registry here): the events and
// contexts that Dalrazo.Api's batch configuration overrides and reads, written from that caller.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace HttpBatchHandler.Events
{
    /// <summary>
    /// Hooks of one batch; each does nothing unless overridden.
    /// </summary>
    public class BatchMiddlewareEvents
    {
        public virtual Task BatchStartAsync(BatchStartContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
        {
            return Task.CompletedTask;
        }

        public virtual Task BatchRequestPreparationAsync(BatchRequestPreparationContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
        {
            return Task.CompletedTask;
        }

        public virtual Task BatchRequestExecutingAsync(BatchRequestExecutingContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
        {
            return Task.CompletedTask;
        }

        public virtual Task BatchRequestExecutedAsync(BatchRequestExecutedContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The outer request, once per batch; State is handed to every later event of the batch.
    /// </summary>
    public class BatchStartContext
    {
        public required HttpRequest Request { get; init; }
        public Object? State { get; set; }
    }

    /// <summary>
    /// One inner request before its HttpContext exists.
    /// </summary>
    public class BatchRequestPreparationContext
    {
        public required IHttpRequestFeature RequestFeature { get; init; }
        public required IFeatureCollection Features { get; init; }
        public Object? State { get; init; }
    }

    public class BatchRequestExecutingContext
    {
        public required HttpRequest Request { get; init; }
    }

    public class BatchRequestExecutedContext
    {
        public required HttpRequest Request { get; init; }
    }
}
