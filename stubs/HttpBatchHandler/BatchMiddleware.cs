// Stand-in for the HttpBatchHandler package (not served by any registry here), written from its
// caller in Dalrazo.Api: a POST of a multipart/mixed body whose parts are whole HTTP requests runs
// each of them through the rest of the pipeline and answers one multipart/batch response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HttpBatchHandler.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace HttpBatchHandler
{
    public class BatchMiddlewareOptions
    {
        public PathString Match { get; set; }
        public BatchMiddlewareEvents Events { get; set; } = new BatchMiddlewareEvents();
    }

    public static class BatchMiddlewareExtensions
    {
        public static IApplicationBuilder UseBatchMiddleware(this IApplicationBuilder p_aplicacion, Action<BatchMiddlewareOptions> p_configura)
        {
            var v_opciones = new BatchMiddlewareOptions();
            p_configura(v_opciones);
            var v_fabrica = p_aplicacion.ApplicationServices.GetRequiredService<IHttpContextFactory>();

            return p_aplicacion.Use(p_siguiente => p_contexto => EjecutaAsync(p_contexto, p_siguiente, v_fabrica, v_opciones));
        }

        private static async Task EjecutaAsync(HttpContext p_contexto, RequestDelegate p_siguiente, IHttpContextFactory p_fabrica, BatchMiddlewareOptions p_opciones)
        {
            if (!HttpMethods.IsPost(p_contexto.Request.Method) || p_contexto.Request.Path != p_opciones.Match)
            {
                await p_siguiente(p_contexto);
                return;
            }

            String? v_limite = MediaTypeHeaderValue.TryParse(p_contexto.Request.ContentType, out var v_tipo)
                && v_tipo.MediaType.Equals("multipart/mixed", StringComparison.OrdinalIgnoreCase)
                ? HeaderUtilities.RemoveQuotes(v_tipo.Boundary).Value : null;
            if (String.IsNullOrEmpty(v_limite))
            {
                p_contexto.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var v_cancelacion = p_contexto.RequestAborted;
            var v_inicio = new BatchStartContext { Request = p_contexto.Request };
            await p_opciones.Events.BatchStartAsync(v_inicio, v_cancelacion);

            String v_limiteDeRespuesta = Guid.NewGuid().ToString();
            p_contexto.Response.ContentType = "multipart/batch; boundary=" + v_limiteDeRespuesta;
            var v_lector = new MultipartReader(v_limite, p_contexto.Request.Body);
            MultipartSection? v_seccion;
            while ((v_seccion = await v_lector.ReadNextSectionAsync(v_cancelacion)) != null)
            {
                var v_peticion = await LeePeticionAsync(v_seccion.Body, p_contexto.Request);
                var v_respuesta = new RespuestaInterna();
                var v_cuerpoDeRespuesta = new MemoryStream();
                var v_features = new FeatureCollection();
                v_features.Set<IHttpRequestFeature>(v_peticion);
                v_features.Set<IHttpResponseFeature>(v_respuesta);
                v_features.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(v_cuerpoDeRespuesta));

                await p_opciones.Events.BatchRequestPreparationAsync(
                    new BatchRequestPreparationContext { RequestFeature = v_peticion, Features = v_features, State = v_inicio.State }, v_cancelacion);

                var v_contextoInterno = p_fabrica.Create(v_features);
                await p_opciones.Events.BatchRequestExecutingAsync(new BatchRequestExecutingContext { Request = v_contextoInterno.Request }, v_cancelacion);
                await p_siguiente(v_contextoInterno);
                await v_respuesta.EjecutaAsync(v_respuesta.AlEmpezar);
                await p_opciones.Events.BatchRequestExecutedAsync(new BatchRequestExecutedContext { Request = v_contextoInterno.Request }, v_cancelacion);

                await p_contexto.Response.WriteAsync(
                    $"--{v_limiteDeRespuesta}\r\nContent-Type: application/http; msgtype=response\r\n\r\n" +
                    $"HTTP/1.1 {v_respuesta.StatusCode} {v_respuesta.ReasonPhrase ?? ReasonPhrases.GetReasonPhrase(v_respuesta.StatusCode)}\r\n", v_cancelacion);
                foreach (var (v_nombre, v_valor) in v_respuesta.Headers)
                {
                    await p_contexto.Response.WriteAsync($"{v_nombre}: {v_valor}\r\n", v_cancelacion);
                }
                await p_contexto.Response.WriteAsync("\r\n", v_cancelacion);
                v_cuerpoDeRespuesta.Position = 0;
                await v_cuerpoDeRespuesta.CopyToAsync(p_contexto.Response.Body, v_cancelacion);
                await p_contexto.Response.WriteAsync("\r\n", v_cancelacion);

                await v_respuesta.EjecutaAsync(v_respuesta.AlCompletar);
                p_fabrica.Dispose(v_contextoInterno);
            }

            await p_contexto.Response.WriteAsync($"--{v_limiteDeRespuesta}--\r\n", v_cancelacion);
        }

        /// <summary>
        /// Reads a whole HTTP request: request line, headers, a blank line and the body.
        /// </summary>
        private static async Task<HttpRequestFeature> LeePeticionAsync(Stream p_parte, HttpRequest p_peticionExterna)
        {
            using var v_lector = new StreamReader(p_parte);
            String[] v_lineaDePeticion = ((await v_lector.ReadLineAsync()) ?? "").Split(' ');
            String v_destino = v_lineaDePeticion.Length > 1 ? v_lineaDePeticion[1] : "/";
            Int32 v_inicioDeConsulta = v_destino.IndexOf('?');

            var v_peticion = new HttpRequestFeature
            {
                Method = v_lineaDePeticion[0],
                Protocol = v_lineaDePeticion.Length > 2 ? v_lineaDePeticion[2] : "HTTP/1.1",
                Scheme = p_peticionExterna.Scheme,
                PathBase = p_peticionExterna.PathBase,
                Path = v_inicioDeConsulta < 0 ? v_destino : v_destino[..v_inicioDeConsulta],
                QueryString = v_inicioDeConsulta < 0 ? "" : v_destino[v_inicioDeConsulta..],
                RawTarget = v_destino,
                Headers = new HeaderDictionary()
            };

            String? v_linea;
            while (!String.IsNullOrEmpty(v_linea = await v_lector.ReadLineAsync()))
            {
                Int32 v_separador = v_linea.IndexOf(':');
                v_peticion.Headers.Append(v_linea[..v_separador].Trim(), v_linea[(v_separador + 1)..].Trim());
            }

            v_peticion.Body = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(await v_lector.ReadToEndAsync()));
            return v_peticion;
        }

        /// <summary>
        /// Keeps the callbacks that the inner pipeline registers, so that they run around the
        /// buffered response as a server would run them.
        /// </summary>
        private class RespuestaInterna : HttpResponseFeature
        {
            public readonly List<(Func<Object, Task>, Object)> AlEmpezar = new();
            public readonly List<(Func<Object, Task>, Object)> AlCompletar = new();

            public override void OnStarting(Func<Object, Task> p_callback, Object p_estado)
            {
                AlEmpezar.Insert(0, (p_callback, p_estado));
            }

            public override void OnCompleted(Func<Object, Task> p_callback, Object p_estado)
            {
                AlCompletar.Insert(0, (p_callback, p_estado));
            }

            public async Task EjecutaAsync(List<(Func<Object, Task>, Object)> p_callbacks)
            {
                foreach (var (v_callback, v_estado) in p_callbacks)
                {
                    await v_callback(v_estado);
                }
            }
        }
    }
}
