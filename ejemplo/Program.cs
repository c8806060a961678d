/*
 * Starts the example web API. It registers controllers, header-based API versioning and OpenAPI
 * documentation, with the documentation options read from the "Documentacion" configuration
 * section and two filters added. It then builds the app, wires the documentation and batch steps
 * and routing into the pipeline, and runs it. All service registration has to finish before Build,
 * and the pipeline steps take effect in the order they are added.
 */
using Dalrazo.Api.Configuraciones;
using Dalrazo.Api.Filtros;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Mvc.Configuraciones;

var v_constructor = WebApplication.CreateBuilder(args);
v_constructor.Services.AddControllers();

var v_inyeccion = new ProveedorDeOpcionesDeInyeccion();
v_inyeccion.Versionado().Usa();
v_constructor.Services.ConfiguraVersionado(v_inyeccion);

var v_seccion = v_constructor.Configuration.GetSection("Documentacion");
// Get returns null when the section is absent; the ! only silences the nullable warning, so this
// needs the section to exist.
var v_opciones = v_seccion.Get<OpcionesDeDocumentacion>()!;
v_constructor.Services.Configure<OpcionesDeDocumentacion>(v_seccion);
v_inyeccion.Documentacion().Usa(ref v_opciones);
v_inyeccion.Documentacion().IncluyeFiltro<FiltroDeOperacionBatch>();
v_inyeccion.Documentacion().IncluyeFiltro<FiltroDeDocumentoIncluyeExtensiones>();
v_constructor.Services.ConfiguraDocumentacion(v_inyeccion);

var v_aplicacion = v_constructor.Build();

var v_configuracion = new ProveedorDeOpcionesDeConfiguracion();
v_configuracion.Documentacion().Usa();
v_aplicacion.ConfiguraDocumentacion(v_configuracion);

// The batch middleware comes before routing, so that its inner requests are routed as well.
var v_middlewares = new OpcionesDeConfiguracionDeMiddlewares();
v_middlewares.IncluyeLotes(0);
// Configura walks the list in insertion order and calls each entry's Configura on the app.
v_middlewares.Configura(v_aplicacion);

v_aplicacion.UseRouting();
v_aplicacion.MapControllers();
v_aplicacion.Run();
