/*
 * Checks the YAML OpenAPI documents and the UI that the app from Aplicacion.CreaAsync serves under
 * /docs. The checks cover one document per API version, titles, schema names, security, a server
 * URL taken from proxy headers, the output of the operation and document filters, and that
 * disabling documentation or removing a filter drops that output. The assertions compare raw YAML
 * substrings, so indentation, quoting and the order of entries are part of what is checked.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dalrazo.Api.Configuraciones;
using Dalrazo.Api.Filtros;
using Xunit;

namespace Dalrazo.Api.Tests
{
    public class PruebasDeDocumentacion
    {
        [Fact]
        public async Task GeneraUnDocumentoPorVersion()
        {
            var v_cliente = await Aplicacion.CreaAsync();

            // v1 and v2 are group names from the 'v'VVV format, so version 2.0 becomes v2.
            String v_documento = await v_cliente.GetStringAsync("/docs/doc/v1/miapi.yaml");
            String v_documentoV2 = await v_cliente.GetStringAsync("/docs/doc/v2/miapi.yaml");

            Assert.Contains("  title: Mi Api\n  description: Api de prueba\n  version: v1\n", v_documento);
            Assert.Contains("  version: v2\n", v_documentoV2);
            Assert.Contains("summary: 'Devuelve la versión, la autorización y el ámbito de la petición'", v_documento);
            Assert.Contains("    Bearer:\n      type: http\n      scheme: bearer\n      bearerFormat: JWT\n", v_documento);
            Assert.Contains("$ref: '#/components/schemas/PedidoDeVenta'", v_documento);
            Assert.Contains("$ref: '#/components/schemas/LineaDePedido'", v_documento);
            Assert.Contains("$ref: '#/components/schemas/EnvoltorioDeLineaDePedido'", v_documento);
            Assert.Contains("$ref: '#/components/schemas/EnvoltorioDePedidoDeVenta'", v_documento);
            Assert.DoesNotContain("campoAntiguo", v_documento);
            Assert.DoesNotContain("/api/valores/antigua", v_documento);
            // OtrosController exists only in version 3.0, so its path must not appear in the v1
            // document.
            Assert.DoesNotContain("/api/otros", v_documento);
        }

        [Fact]
        public async Task SirveLaInterfazYElDocumentoConLaUrlDelProxy()
        {
            var v_cliente = await Aplicacion.CreaAsync();
            var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/docs/doc/v2/miapi.yaml");
            v_peticion.Headers.Add("X-Forwarded-Proto", "https");
            v_peticion.Headers.Add("X-Forwarded-Host", "api.ejemplo.example");
            // These forwarded headers are expected to become the document's server URL, as the
            // assertion on servers below shows.
            v_peticion.Headers.Add("X-Forwarded-Prefix", "prefijo");

            String v_documento = await (await v_cliente.SendAsync(v_peticion)).Content.ReadAsStringAsync();
            String v_pagina = await v_cliente.GetStringAsync("/docs/index.html");
            String v_configuracion = await v_cliente.GetStringAsync("/docs/index.js");

            Assert.Contains("servers:\n  - url: https://api.ejemplo.example/prefijo\n", v_documento);
            Assert.Contains("<script src='/propio.js'", v_pagina);
            Assert.Contains("<link href='/propio.css'", v_pagina);
            Assert.Contains("{\"url\":\"doc/v1/miapi.yaml\",\"name\":\"V1\"},{\"url\":\"doc/v2/miapi.yaml\",\"name\":\"V2\"}", v_configuracion);
        }

        [Fact]
        public async Task LosFiltrosDeOperacionMarcanAutorizacionEnlacesYConexiones()
        {
            var v_cliente = await Aplicacion.CreaAsync();

            String v_documento = await v_cliente.GetStringAsync("/docs/doc/v1/miapi.yaml");

            // The substring requires the 403 response and the Bearer security entry to close the
            // POST operation and to be followed directly by the conexion path.
            Assert.Contains("        '403':\n          description: Prohibido\n      security:\n        - Bearer: [ ]\n  /api/valores/conexion:", v_documento);
            Assert.Contains("      externalDocs:\n        description: Manual\n        url: https://ejemplo.example/manual\n", v_documento);
            // Actions return String, yet no text/plain media type may appear in the document.
            Assert.DoesNotContain("text/plain", v_documento);
            Assert.Contains("        - name: ssid\n          in: header\n", v_documento);
            // The 401 response must come right before the /batch path, so the batch path follows
            // the controller paths.
            Assert.Contains("        '401':\n          description: No autorizado.\n  /batch:", v_documento);
        }

        [Fact]
        public async Task LosFiltrosDeDocumentoAnadenLotesYExtensiones()
        {
            var v_cliente = await Aplicacion.CreaAsync();

            String v_documento = await v_cliente.GetStringAsync("/docs/doc/v1/miapi.yaml");

            Assert.Contains("  /batch:\n    summary: Solicitudes por lotes\n", v_documento);
            Assert.Contains("  - name: Valores\n    description: Valores de prueba\n    x-apigen-titulo: Valores\n", v_documento);
            Assert.Contains("  - name: SolicitudesPorLotes\n", v_documento);
            // A value that is not a string stops the generation of its document.
            await Assert.ThrowsAsync<NotSupportedException>(() => v_cliente.GetStringAsync("/docs/doc/v3/miapi.yaml"));
        }

        [Fact]
        public async Task SinHabilitarOTrasQuitarNoHayDocumentoNiFiltros()
        {
            var v_opciones = new OpcionesDeInyeccionDeDocumentacion();
            // A new options object has no Usa call, and both including and removing a filter throw
            // on it.
            Assert.Throws<InvalidOperationException>(() => v_opciones.IncluyeFiltro<FiltroDeOperacionBatch>());
            Assert.Throws<InvalidOperationException>(() => v_opciones.QuitaFiltro<FiltroDeOperacionBatch>());

            var v_deshabilitada = await Aplicacion.CreaAsync(p_habilitada: false);
            // Removing FiltroDeOperacionBatch is expected to remove the /batch path from the
            // document.
            var v_sinFiltro = await Aplicacion.CreaAsync(p_documentacion: p_opciones => p_opciones.QuitaFiltro<FiltroDeOperacionBatch>());

            // With documentation disabled, both the document and the UI page answer 404.
            Assert.Equal(HttpStatusCode.NotFound, (await v_deshabilitada.GetAsync("/docs/doc/v1/miapi.yaml")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await v_deshabilitada.GetAsync("/docs/index.html")).StatusCode);
            Assert.DoesNotContain("/batch:", await v_sinFiltro.GetStringAsync("/docs/doc/v1/miapi.yaml"));
        }
    }
}
