/*
 * Extension methods that route documentation setup through option objects. The provider overloads
 * look up, or create, the documentation options held by a ProveedorDeOpcionesDeInyeccion or
 * ProveedorDeOpcionesDeConfiguracion and pass them to the options overloads. Those overloads hand
 * the work to the options' own Configura. The injection options act on the service collection and
 * the configuration options act on the application pipeline.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Dalrazo.Inyecciones.Configuraciones;

namespace Dalrazo.Api.Configuraciones
{
    public static class ConfiguracionDeDocumentacion
    {
        public static void ConfiguraDocumentacion ( this IServiceCollection p_servicios, OpcionesDeInyeccionDeDocumentacion p_opciones )
        {
            p_opciones.Configura(p_servicios);
        }

        public static void ConfiguraDocumentacion ( this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones )
        {
            // Going through Documentacion means a provider without documentation options still
            // gets configured, using a fresh default instance.
            p_servicios.ConfiguraDocumentacion(p_opciones.Documentacion());
        }

        public static void ConfiguraDocumentacion ( this IApplicationBuilder p_aplicacion, OpcionesDeConfiguracionDeDocumentacion p_opciones )
        {
            p_opciones.Configura(p_aplicacion);
        }

        public static void ConfiguraDocumentacion ( this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones )
        {
            p_aplicacion.ConfiguraDocumentacion(p_opciones.Documentacion());
        }

        public static OpcionesDeConfiguracionDeDocumentacion Documentacion ( this ProveedorDeOpcionesDeConfiguracion p_proveedor )
        {
            // A null from Dame means no options were stored yet, so a default instance is created
            // and put into the provider with Asigna before it is returned.
            var l_opcionesDeDocumentacion = p_proveedor.Dame<OpcionesDeConfiguracionDeDocumentacion>();
            if (l_opcionesDeDocumentacion == null)
            {
                l_opcionesDeDocumentacion = new OpcionesDeConfiguracionDeDocumentacion();
                p_proveedor.Asigna(l_opcionesDeDocumentacion);
            }
            return l_opcionesDeDocumentacion;
        }

        public static OpcionesDeInyeccionDeDocumentacion Documentacion( this ProveedorDeOpcionesDeInyeccion p_proveedor )
        {
            var l_opcionesDeDocumentacion = p_proveedor.Dame<OpcionesDeInyeccionDeDocumentacion>();
            if (l_opcionesDeDocumentacion == null)
            {
                l_opcionesDeDocumentacion = new OpcionesDeInyeccionDeDocumentacion();
                p_proveedor.Asigna(l_opcionesDeDocumentacion);
            }
            return l_opcionesDeDocumentacion;
        }
    }
}
