using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;

namespace Dalrazo.Mvc.Configuraciones
{
    /// <summary>
    /// Lista ordenada de middlewares que se aplican a la canalización de una API
    /// </summary>
    public class OpcionesDeConfiguracionDeMiddlewares
    {
        private readonly List<IConfiguracion> configuraciones = new List<IConfiguracion>();

        /// <summary>
        /// Inserta la configuración en la posición indicada de la lista
        /// </summary>
        public void Incluye(Int32 p_posicion, IConfiguracion p_configuracion)
        {
            configuraciones.Insert(p_posicion, p_configuracion);
        }

        /// <summary>
        /// Quita todas las configuraciones de tipo T
        /// </summary>
        public void Quita<T>()
            where T : IConfiguracion
        {
            configuraciones.RemoveAll(c => c is T);
        }

        /// <summary>
        /// Aplica las configuraciones incluidas, en orden, a la canalización de la aplicación
        /// </summary>
        public void Configura(IApplicationBuilder p_aplicacion)
        {
            foreach (IConfiguracion c in configuraciones)
            {
                c.Configura(p_aplicacion);
            }
        }

        public interface IConfiguracion
        {
            void Configura(IApplicationBuilder p_aplicacion);
        }
    }
}
