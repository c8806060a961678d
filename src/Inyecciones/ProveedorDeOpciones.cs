using System;
using System.Collections.Generic;

namespace Dalrazo.Inyecciones.Configuraciones
{
    /// <summary>
    /// Opciones que se aplican al registrar los servicios de una API
    /// </summary>
    public interface IOpcionesDeInyeccion
    {
    }

    /// <summary>
    /// Opciones que se aplican al configurar la canalización de una API
    /// </summary>
    public interface IOpcionesDeConfiguracion
    {
    }

    /// <summary>
    /// Guarda un objeto de opciones por tipo, para que las llamadas sucesivas compartan la misma
    /// instancia.
    /// </summary>
    public abstract class ProveedorDeOpciones<TOpciones>
        where TOpciones : class
    {
        private readonly Dictionary<Type, TOpciones> opciones = new Dictionary<Type, TOpciones>();

        /// <summary>
        /// Devuelve las opciones de tipo T asignadas antes, o null si no hay ninguna
        /// </summary>
        public T? Dame<T>()
            where T : class, TOpciones
        {
            return opciones.TryGetValue(typeof(T), out TOpciones? v_opciones) ? (T)v_opciones : null;
        }

        /// <summary>
        /// Asigna las opciones de tipo T, sustituyendo las anteriores
        /// </summary>
        public void Asigna<T>(T p_opciones)
            where T : class, TOpciones
        {
            opciones[typeof(T)] = p_opciones;
        }
    }

    public class ProveedorDeOpcionesDeInyeccion : ProveedorDeOpciones<IOpcionesDeInyeccion>
    {
    }

    public class ProveedorDeOpcionesDeConfiguracion : ProveedorDeOpciones<IOpcionesDeConfiguracion>
    {
    }
}
