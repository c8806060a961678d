/*
 * Extension methods that hook API versioning into service registration. Both ConfiguraVersionado
 * overloads end in OpcionesDeInyeccionDeVersionado.Configura; the provider overload first gets
 * those options through Versionado.
 */
using Dalrazo.Inyecciones.Configuraciones;

using Microsoft.Extensions.DependencyInjection;
namespace Dalrazo.Api.Configuraciones
{
    public static class ConfiguracionDeVersionado
    {
        /// <summary>
        /// Configura, para una API, el uso de versionado
        /// </summary>
        /// <param name="p_servicios"></param>
        public static void ConfiguraVersionado(this IServiceCollection p_servicios, OpcionesDeInyeccionDeVersionado p_opciones)
        {
            p_opciones.Configura(p_servicios);
        }

        /// <summary>
        /// Configura, para una API, el uso de versionado
        /// </summary>
        /// <param name="p_servicios"></param>
        public static void ConfiguraVersionado(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        {
            ConfiguraVersionado(p_servicios, p_opciones.Versionado());
        }

        /// <summary>
        /// Returns the versioning options held by the provider. When the provider has none, it
        /// creates a new instance and stores it with Asigna, so callers never receive null.
        /// </summary>
        public static OpcionesDeInyeccionDeVersionado Versionado(this ProveedorDeOpcionesDeInyeccion p_proveedor)
        {
            OpcionesDeInyeccionDeVersionado v_versionado = p_proveedor.Dame<OpcionesDeInyeccionDeVersionado>();

            if (v_versionado == null)
            {
                v_versionado = new OpcionesDeInyeccionDeVersionado();
                p_proveedor.Asigna(v_versionado);
            }

            return v_versionado;
        }
    }
}
