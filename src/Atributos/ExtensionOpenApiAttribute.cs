using System;

namespace Dalrazo.Api.Atributos
{
    /// <summary>
    /// Define una extensión OpenAPI para un contrato de datos
    /// </summary>
    /// <remarks>
    /// En el <paramref name="p_extension"/> se recomienda indicar la directiva x-que-pretenda. 
    /// </remarks>
    /// <param name="p_extension"></param>
    /// <param name="p_valor"></param>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ExtensionOpenApiAttribute : Attribute
    {
        /// <summary>
        /// Several of these may be applied to one class, each adding one extension.
        /// </summary>
        public String Extension { get; init; }
        public Object Valor { get; init; }

        /// <summary>
        /// The value is stored as given; the extension name is expected to start with x-.
        /// </summary>
        public ExtensionOpenApiAttribute(String p_extension, Object p_valor)
        {
            this.Extension = p_extension;
            this.Valor = p_valor;
        }
    }
}
