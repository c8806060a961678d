/*
 * Builds an in-memory test host that sets up the library as ejemplo/Program.cs does, with the
 * documentation options built in code, and returns an HttpClient bound to it. It also declares the
 * controllers and models that the tests call and document. A test can use the optional parameters
 * to disable documentation, change documentation options before they are registered, or change the
 * middleware list before it is applied. The models cover schema naming: a renaming attribute, a
 * DataContract name, a generic wrapper and obsolete members.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Dalrazo.Api.Atributos;
using Dalrazo.Api.Configuraciones;
using Dalrazo.Api.Filtros;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Mvc.Configuraciones;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dalrazo.Api.Tests
{
    /// <summary>
    /// An in-memory web app that starts the library as a caller would.
    /// </summary>
    public static class Aplicacion
    {
        public static async Task<HttpClient> CreaAsync(
            Boolean p_habilitada = true,
            Action<OpcionesDeInyeccionDeDocumentacion>? p_documentacion = null,
            Action<OpcionesDeConfiguracionDeMiddlewares>? p_middlewares = null)
        {
            var v_constructor = WebApplication.CreateBuilder();
            // The test server replaces the real server, so the client from GetTestClient sends
            // requests in memory with no socket.
            v_constructor.WebHost.UseTestServer();
            // Adds this test assembly so that its controllers are found even though the entry
            // assembly is the test runner.
            v_constructor.Services.AddControllers().AddApplicationPart(typeof(Aplicacion).Assembly);
            // Scoped gives one instance per request scope; Get returns its Id so a test can tell
            // whether two batch parts shared a scope.
            v_constructor.Services.AddScoped<Ambito>();

            var v_opciones = new OpcionesDeDocumentacion
            {
                Habilitada = p_habilitada,
                Titulo = "Mi Api",
                Descripcion = "Api de prueba",
                Ruta = AppContext.BaseDirectory,
                RutaUI = "docs"
            };
            // Registers this very instance as IOptions, in place of the configuration binding that
            // the example program uses.
            v_constructor.Services.AddSingleton(Options.Create(v_opciones));

            var v_inyeccion = new ProveedorDeOpcionesDeInyeccion();
            v_inyeccion.Versionado().Usa();
            v_constructor.Services.ConfiguraVersionado(v_inyeccion);
            v_inyeccion.Documentacion().Usa(ref v_opciones);
            v_inyeccion.Documentacion().IncluyeFiltro<FiltroDeOperacionBatch>();
            v_inyeccion.Documentacion().IncluyeFiltro<FiltroDeDocumentoIncluyeExtensiones>();
            // Runs after both filters are included, so a test can remove one, and before
            // ConfiguraDocumentacion consumes the options.
            p_documentacion?.Invoke(v_inyeccion.Documentacion());
            v_constructor.Services.ConfiguraDocumentacion(v_inyeccion);

            var v_aplicacion = v_constructor.Build();
            var v_middlewares = new OpcionesDeConfiguracionDeMiddlewares();
            v_middlewares.IncluyeLotes(0);
            // Runs after IncluyeLotes, so a test can drop the batch step with QuitaLotes before
            // the list is applied.
            p_middlewares?.Invoke(v_middlewares);
            v_middlewares.Configura(v_aplicacion);

            var v_configuracion = new ProveedorDeOpcionesDeConfiguracion();
            // The documentation tests expect these two paths as the script and stylesheet of
            // /docs/index.html.
            v_configuracion.Documentacion().Usa("/propio.js", "/propio.css");
            v_aplicacion.ConfiguraDocumentacion(v_configuracion);
            v_aplicacion.UseRouting();
            v_aplicacion.MapControllers();

            // StartAsync starts the host without blocking, unlike Run, so the client can be
            // returned.
            await v_aplicacion.StartAsync();
            return v_aplicacion.GetTestClient();
        }
    }

    public class Ambito
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    /// <summary>
    /// Valores de prueba
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [ApiVersion("2.0")]
    [Route("api/valores")]
    [ExtensionOpenApi("x-apigen-titulo", "Valores")]
    public class ValoresController : ControllerBase
    {
        /// <summary>
        /// Uses generic wrappers of both models, which the documentation tests expect as
        /// EnvoltorioDeLineaDePedido and EnvoltorioDePedidoDeVenta.
        /// </summary>
        [HttpPut("envoltorio")]
        public Envoltorio<Pedido> Envuelve(Envoltorio<Linea> p_linea)
        {
            return new Envoltorio<Pedido>();
        }

        /// <summary>
        /// Devuelve la versión, la autorización y el ámbito de la petición
        /// </summary>
        [HttpGet]
        [EnlaceDocumentacion("Manual", "https://ejemplo.example/manual")]
        public String Get([FromServices] Ambito p_ambito)
        {
            // The three fields separated by | are what the versioning and batch tests match:
            // version, Authorization header and scope Id.
            return $"{HttpContext.GetRequestedApiVersion()}|{Request.Headers.Authorization}|{p_ambito.Id}";
        }

        /// <summary>
        /// Authorize makes the tests expect 401 and 403 responses and a Bearer security entry on
        /// this operation.
        /// </summary>
        [HttpPost]
        [Authorize]
        public Pedido Crea(Pedido p_pedido)
        {
            return p_pedido;
        }

        [HttpGet("conexion")]
        public String Conexion(IDbConnection conexion)
        {
            return "";
        }

        /// <summary>
        /// The tests expect an obsolete action to be left out of the document.
        /// </summary>
        [HttpGet("antigua")]
        [Obsolete]
        public String Antigua()
        {
            return "";
        }
    }

    /// <summary>
    /// Solo de la versión 3.0, con una extensión que no es texto
    /// </summary>
    [ApiController]
    [ApiVersion("3.0")]
    [Route("api/otros")]
    [ExtensionOpenApi("x-orden", 3)]
    public class OtrosController : ControllerBase
    {
        /// <summary>
        /// Nada
        /// </summary>
        [HttpGet]
        public String Get()
        {
            return "";
        }
    }

    /// <summary>
    /// Esquema makes the tests expect the schema name PedidoDeVenta rather than Pedido.
    /// </summary>
    [Esquema("PedidoDeVenta")]
    public class Pedido
    {
        public Linea? Linea { get; set; }

        /// <summary>
        /// The tests expect this obsolete property to be absent from the schema.
        /// </summary>
        [Obsolete]
        public String? CampoAntiguo { get; set; }
    }

    public class Envoltorio<T>
    {
        public T? Dato { get; set; }
    }

    /// <summary>
    /// The DataContract name is the one the tests expect for the schema: LineaDePedido.
    /// </summary>
    [DataContract(Name = "LineaDePedido")]
    public class Linea
    {
        public Int32 Cantidad { get; set; }
    }
}
