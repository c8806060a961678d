/*
 * Attribute that carries a name; NombreDeEsquema gives it first precedence for schema ids.
 */
using System;

namespace Dalrazo.Api.Atributos
{
    public class EsquemaAttribute : Attribute
    {
        public String? Nombre { get; set; }

        public EsquemaAttribute(String p_nombre)
        {
            Nombre = p_nombre;
        }
    }
}
