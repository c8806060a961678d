/*
 * Adds an optional batch-request endpoint at "/batch" to the middleware options and makes each
 * sub-request behave like its outer request. The extension methods add or remove a
 * ConfiguracionLotes in the options. When that entry is applied to the application, it installs
 * the batch middleware with an Eventos handler. At batch start, Eventos saves the outer
 * Authorization header and API versioning feature in the context State. Before each sub-request it
 * copies them across, and around execution it gives each sub-request its own service scope, which
 * is disposed once the sub-request finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using HttpBatchHandler;
using HttpBatchHandler.Events;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Api.Configuraciones
{
    public static class ConfiguracionDeMiddlewares
    {
        /// <summary>
        /// The position is passed unchanged to Incluye; QuitaLotes removes the entry by its type,
        /// so it needs no position.
        /// </summary>
        public static void IncluyeLotes(this OpcionesDeConfiguracionDeMiddlewares p_opciones, Int32 posicion)
        {
            p_opciones.Incluye(posicion, new ConfiguracionLotes());
        }

        public static void QuitaLotes(this OpcionesDeConfiguracionDeMiddlewares p_opciones)
        {
            p_opciones.Quita<ConfiguracionLotes>();
        }

        private class ConfiguracionLotes : OpcionesDeConfiguracionDeMiddlewares.IConfiguracion
        {
            public void Configura(IApplicationBuilder p_aplicacion)
            {
                ConfiguraMiddlewareDeEjecucionEnLotes(p_aplicacion, "/batch");
            }

            private void ConfiguraMiddlewareDeEjecucionEnLotes(IApplicationBuilder p_aplicacion, String p_ruta)
            {
                p_aplicacion.UseBatchMiddleware(p_opciones =>
                {
                    p_opciones.Match = p_ruta;
                    p_opciones.Events = new Eventos();
                });
            }

            private class Eventos : BatchMiddlewareEvents
            {
                /// <summary>
                /// Runs once per batch, before any sub-request, and the State set here is what
                /// BatchRequestPreparationAsync casts back. TryGetValue leaves the header empty
                /// when the outer request has no Authorization, and the feature is null when
                /// versioning is not in use.
                /// </summary>
                public override Task BatchStartAsync(BatchStartContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
                {
                    p_contexto
                        .Request
                        .Headers
                        .TryGetValue(Microsoft.Net.Http.Headers.HeaderNames.Authorization, out var v_authorizationHeader);

                    var v_apiVersioningFeature = p_contexto.Request.HttpContext.Features
                        .Get<Microsoft.AspNetCore.Mvc.Versioning.IApiVersioningFeature>();

                    p_contexto.State = new EstadoDeSolicitud(v_authorizationHeader, v_apiVersioningFeature);

                    return base.BatchStartAsync(p_contexto, p_tokenDeCancelacion);
                }

                public override Task BatchRequestPreparationAsync(BatchRequestPreparationContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
                {
                    EstadoDeSolicitud? v_estadoDeSolicitud = p_contexto.State as EstadoDeSolicitud;

                    if (v_estadoDeSolicitud != null)
                    {
                        // TryAdd keeps any Authorization header the sub-request already carries,
                        // so the outer token only fills the gap.
                        p_contexto
                            .RequestFeature
                            .Headers
                            .TryAdd(Microsoft.Net.Http.Headers.HeaderNames.Authorization, v_estadoDeSolicitud.AuthorizationHeader);
                    }

                    p_contexto.Features
                        .Set<Microsoft.AspNetCore.Mvc.Versioning.IApiVersioningFeature>(v_estadoDeSolicitud.ApiVersioningFeature);

                    return base.BatchRequestPreparationAsync(p_contexto, p_tokenDeCancelacion);
                }

                public override Task BatchRequestExecutingAsync(BatchRequestExecutingContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
                {
                    // A fresh RequestServicesFeature built on the scope factory gives the
                    // sub-request its own scoped services instead of sharing those of the outer
                    // request.
                    var v_serviceScopeFactory = p_contexto.Request.HttpContext.RequestServices.GetService<IServiceScopeFactory>();
                    var v_requestServicesFeature = new Microsoft.AspNetCore.Http.Features.RequestServicesFeature(p_contexto.Request.HttpContext, v_serviceScopeFactory);

                    p_contexto
                        .Request
                        .HttpContext
                        .Features
                        .Set<Microsoft.AspNetCore.Http.Features.IServiceProvidersFeature>(v_requestServicesFeature);

                    return base.BatchRequestExecutingAsync(p_contexto, p_tokenDeCancelacion);
                }

                public override Task BatchRequestExecutedAsync(BatchRequestExecutedContext p_contexto, CancellationToken p_tokenDeCancelacion = default)
                {
                    var v_requestServicesFeature =
                        p_contexto.Request.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IServiceProvidersFeature>() as Microsoft.AspNetCore.Http.Features.RequestServicesFeature;

                    // Disposing the feature releases the scope created in
                    // BatchRequestExecutingAsync; the null-conditional call skips disposal when
                    // the feature in place is not a RequestServicesFeature.
                    v_requestServicesFeature?.Dispose();

                    return base.BatchRequestExecutedAsync(p_contexto, p_tokenDeCancelacion);
                }
            }

            /// <summary>
            /// Carries what BatchStartAsync captures from the outer request over to each
            /// sub-request.
            /// </summary>
            private record EstadoDeSolicitud(
                Microsoft.Extensions.Primitives.StringValues AuthorizationHeader,
                Microsoft.AspNetCore.Mvc.Versioning.IApiVersioningFeature ApiVersioningFeature);
        }
    }
}
