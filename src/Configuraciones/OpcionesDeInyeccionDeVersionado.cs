/*
 * Records whether API versioning should be registered and applies that choice to the service
 * collection. Usa creates the inner Configuracion and Quita drops it. Configura does nothing
 * unless Usa was the last of the two called; otherwise it passes the services to IncluyeVersionado
 * on that Configuracion.
 */
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Api.Configuraciones
{
    public partial class OpcionesDeInyeccionDeVersionado : IOpcionesDeInyeccion
    {
        private IConfiguracion? configuracion;
            
        /// <summary>
        /// Quita la configración actual
        /// </summary>
        public void Quita()
        {
            configuracion = null;
        }

        /// <summary>
        /// Añade el uso de la inyección 
        /// </summary>
        public void Usa()
        {
            configuracion = new Configuracion();
        }

        /// <summary>
        /// Reached from the ConfiguraVersionado extension methods while services are being
        /// registered.
        /// </summary>
        internal void Configura(IServiceCollection p_servicios)
        {
            if (configuracion == null)
            {
                return;
            }

            configuracion.Configura(p_servicios);
        }

        private partial class Configuracion : IConfiguracion
        {
            public Configuracion()
            {
            }

            public void Configura(IServiceCollection p_servicios)
            {
                IncluyeVersionado(p_servicios);
            }
        }

        private interface IConfiguracion
        {
            void Configura(IServiceCollection p_servicios);
        }
    }

}
