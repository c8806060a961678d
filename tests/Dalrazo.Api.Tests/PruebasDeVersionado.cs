/*
 * Checks that the api-version header selects the version and that requests without it fall back to
 * 1.0, along with the api-supported-versions header. It also checks that calling Quita after Usa
 * leaves versioning unregistered.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dalrazo.Api.Configuraciones;
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrazo.Api.Tests
{
    public class PruebasDeVersionado
    {
        [Fact]
        public async Task LaVersionSeEligePorCabeceraYSinEllaSeUsaLaPorDefecto()
        {
            var v_cliente = await Aplicacion.CreaAsync();

            var v_sinVersion = await v_cliente.GetAsync("/api/valores");
            var v_peticion = new HttpRequestMessage(HttpMethod.Get, "/api/valores");
            v_peticion.Headers.Add("api-version", "2.0");
            var v_conVersion = await v_cliente.SendAsync(v_peticion);

            Assert.StartsWith("1.0|", await v_sinVersion.Content.ReadAsStringAsync());
            Assert.StartsWith("2.0|", await v_conVersion.Content.ReadAsStringAsync());
            // ReportApiVersions adds this header, which lists the versions the controller
            // declares.
            Assert.Equal("1.0, 2.0", v_sinVersion.Headers.GetValues("api-supported-versions").Single());
        }

        [Fact]
        public void TrasQuitaNoSeRegistraNada()
        {
            var v_proveedor = new ProveedorDeOpcionesDeInyeccion();
            var v_servicios = new ServiceCollection();

            v_proveedor.Versionado().Usa();
            v_proveedor.Versionado().Quita();
            v_servicios.ConfiguraVersionado(v_proveedor);

            // AddVersionedApiExplorer registers IApiVersionDescriptionProvider, so its absence
            // shows that that registration did not run.
            Assert.DoesNotContain(v_servicios, s => s.ServiceType == typeof(IApiVersionDescriptionProvider));
        }
    }
}
