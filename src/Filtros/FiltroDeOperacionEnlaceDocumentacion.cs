/*
 * Operation filter that sets an operation's external documentation link from the
 * EnlaceDocumentacionAttribute on its action method, when that attribute is present.
 */
using System;
using System.Reflection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Dalrazo.Api.Atributos;

namespace Dalrazo.Api.Filtros
{
    internal class FiltroDeOperacionEnlaceDocumentacion : IOperationFilter
    {
        public void Apply ( OpenApiOperation p_operacion, OperationFilterContext p_contexto )
        {
            if (!p_contexto.ApiDescription.TryGetMethodInfo(out var l_metodo) || l_metodo == null) return;

            var l_atributo = l_metodo.GetCustomAttribute<EnlaceDocumentacionAttribute>();
            if (l_atributo == null) return;

            // new Uri throws for a null, relative or malformed Url, so a bad attribute value makes
            // document generation fail.
            p_operacion.ExternalDocs = new OpenApiExternalDocs
            {
                Description = l_atributo.Descripcion,
                Url = new Uri(l_atributo.Url)
            };
        }
    }
}
