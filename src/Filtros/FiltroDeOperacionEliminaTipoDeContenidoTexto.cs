/*
 * Operation filter that removes the text/plain media type from every response of each operation,
 * leaving the other content types in place.
 */
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros
{
    internal class FiltroDeOperacionEliminaTipoDeContenidoTexto : IOperationFilter
    {
        public void Apply ( OpenApiOperation operation, OperationFilterContext context )
        {
            foreach (var (l_codigo, l_respuesta) in operation.Responses)
            {
                // Content is keyed by media type, so at most one entry per response can match.
                var l_tiposDeContenidoTexto = l_respuesta.Content.Where(p => p.Key == "text/plain");
                foreach (var l_tipoDeContenidoTexto in l_tiposDeContenidoTexto) l_respuesta.Content.Remove(l_tipoDeContenidoTexto);
            }
        }
    }
}
