/*
 * Document filter that copies ExtensionOpenApiAttribute values from controller classes onto the
 * OpenAPI tag named after the controller, adding them as tag extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;
using Dalrazo.Api.Atributos;

namespace Dalrazo.Api.Filtros
{
    public class FiltroDeDocumentoIncluyeExtensiones : IDocumentFilter
    {
        public void Apply ( OpenApiDocument p_documento, DocumentFilterContext p_contexto )
        {
            foreach (var l_descriptorDeApi in p_contexto.ApiDescriptions)
            {
                if (!l_descriptorDeApi.TryGetMethodInfo(out var l_informacion)) continue;
                var l_clase = l_informacion.DeclaringType;
                var l_atributos = l_clase.GetCustomAttributes<ExtensionOpenApiAttribute>();
                if (!l_atributos.Any()) continue;
                // Only classes ending in "Controller" qualify, because the next line strips those
                // ten characters: "UsuariosController" gives the tag name "Usuarios". If no tag
                // has that name, the class is skipped.
                if (!l_clase.Name.EndsWith("Controller")) continue;

                var l_nombre = l_clase.Name[..^10];
                var l_tag = p_documento.Tags.SingleOrDefault(p_tag => p_tag.Name == l_nombre);
                if (l_tag == null) continue;

                l_tag.Extensions ??= new System.Collections.Generic.Dictionary<string, IOpenApiExtension>();

                // TryAdd keeps the first value for each extension name, so the repeated passes for
                // each action of the same controller, or duplicate attributes, add nothing. Any
                // Valor that is not a string throws NotSupportedException.
                foreach (var l_atributo in l_atributos)
                    _ = l_tag.Extensions.TryAdd(l_atributo.Extension, l_atributo.Valor switch
                    {
                        string l_valor => new OpenApiString(l_valor),
                        _ => throw new NotSupportedException()
                    });
            }
        }
    }
}
