/*
 * Sends a multipart/mixed batch to /batch and checks the multipart/batch response part by part. It
 * also checks that a body that is not multipart gets 400 and that /batch has no route once the
 * batch step is removed. Peticion puts an outer Authorization header and api-version 2.0 on every
 * request, so the tests can see which outer headers reach the inner requests.
 */
using System;
using System.Net;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dalrazo.Api.Configuraciones;
using Xunit;

namespace Dalrazo.Api.Tests
{
    public class PruebasDeLotes
    {
        /// <summary>
        /// Three parts with the boundary lote: one with no Authorization, one with its own, and one
        /// unknown path, followed by the closing "--lote--".
        /// </summary>
        private const String Lote =
            "--lote\r\nContent-Type: application/http; msgtype=request\r\n\r\n" +
            "GET /api/valores HTTP/1.1\r\nHost: localhost\r\n\r\n" +
            "--lote\r\nContent-Type: application/http; msgtype=request\r\n\r\n" +
            "GET /api/valores HTTP/1.1\r\nHost: localhost\r\nAuthorization: Bearer propio\r\n\r\n" +
            "--lote\r\nContent-Type: application/http; msgtype=request\r\n\r\n" +
            "GET /noexiste HTTP/1.1\r\nHost: localhost\r\n\r\n" +
            "--lote--\r\n";

        private static HttpRequestMessage Peticion(String p_cuerpo, String p_tipo)
        {
            var v_peticion = new HttpRequestMessage(HttpMethod.Post, "/batch") { Content = new StringContent(p_cuerpo) };
            // StringContent sets text/plain, so the header is removed and added again without
            // validation to send the exact type given.
            v_peticion.Content.Headers.Remove("Content-Type");
            v_peticion.Content.Headers.TryAddWithoutValidation("Content-Type", p_tipo);
            v_peticion.Headers.TryAddWithoutValidation("Authorization", "Bearer externo");
            v_peticion.Headers.Add("api-version", "2.0");
            return v_peticion;
        }

        [Fact]
        public async Task LasPeticionesInternasSeRespondenEnOrdenConLaAutorizacionYLaVersionExternas()
        {
            var v_cliente = await Aplicacion.CreaAsync();

            var v_respuesta = await v_cliente.SendAsync(Peticion(Lote, "multipart/mixed; boundary=lote"));
            String v_cuerpo = await v_respuesta.Content.ReadAsStringAsync();

            Assert.Equal(HttpStatusCode.OK, v_respuesta.StatusCode);
            Assert.Equal("multipart/batch", v_respuesta.Content.Headers.ContentType!.MediaType);
            String v_limite = v_respuesta.Content.Headers.ContentType.Parameters.Single(p => p.Name == "boundary").Value!;
            // Splitting on "--" plus the boundary gives an empty prefix, the three parts and the
            // "--\r\n" tail: 5 pieces.
            String[] v_partes = v_cuerpo.Split("--" + v_limite);
            Assert.Equal(5, v_partes.Length);
            Assert.Equal("--\r\n", v_partes[4]);
            Assert.All(v_partes[1..4], p => Assert.StartsWith("\r\nContent-Type: application/http; msgtype=response\r\n\r\nHTTP/1.1 ", p));
            // The first inner request has no Authorization of its own but shows the outer "Bearer
            // externo" and version 2.0; group 1 captures the scope Id.
            var v_primera = Regex.Match(v_partes[1], "200 OK\r\n.*api-supported-versions: 1.0, 2.0\r\n.*\r\n2.0\\|Bearer externo\\|(.+)\r\n$", RegexOptions.Singleline);
            var v_segunda = Regex.Match(v_partes[2], "200 OK\r\n.*\r\n\r\n2.0\\|Bearer propio\\|(.+)\r\n$", RegexOptions.Singleline);
            Assert.True(v_primera.Success && v_segunda.Success);
            // Different Ids mean each inner request runs in its own scope.
            Assert.NotEqual(v_primera.Groups[1].Value, v_segunda.Groups[1].Value);
            // An unknown path is still answered in its place, as a 404 part.
            Assert.Contains("HTTP/1.1 404 Not Found\r\n", v_partes[3]);
        }

        [Fact]
        public async Task UnCuerpoQueNoEsMultipartSeRechazaYSinLotesNoHayRuta()
        {
            var v_cliente = await Aplicacion.CreaAsync();
            var v_sinLotes = await Aplicacion.CreaAsync(p_middlewares: p_opciones => p_opciones.QuitaLotes());

            var v_rechazada = await v_cliente.SendAsync(Peticion("{}", "application/json"));
            // Without the batch step, nothing handles POST /batch, so it answers 404.
            var v_sinRuta = await v_sinLotes.SendAsync(Peticion(Lote, "multipart/mixed; boundary=lote"));

            // An application/json body has no multipart/mixed boundary, so the batch step answers
            // 400.
            Assert.Equal(HttpStatusCode.BadRequest, v_rechazada.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, v_sinRuta.StatusCode);
        }
    }
}
