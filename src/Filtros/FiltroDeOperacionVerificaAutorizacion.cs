/*
 * Operation filter that marks actions needing authorization. For those actions it adds 401 and 403
 * responses when they are absent and attaches a security requirement pointing at the "Bearer"
 * scheme.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros
{
    internal class FiltroDeOperacionVerificaAutorizacion : IOperationFilter
    {
        public void Apply ( OpenApiOperation p_operacion, OperationFilterContext p_contexto )
        {
            if (!p_contexto.ApiDescription.TryGetMethodInfo(out var l_metodo) || l_metodo == null) return;

            var l_tieneAtributoAutorizacion = false;
            // An Authorize attribute on the class, read through ReflectedType, protects every
            // action unless the method carries AllowAnonymous. Without a class-level Authorize,
            // only a method-level Authorize counts, and inherited attributes are included. For
            // example, an Authorize class with an AllowAnonymous method leaves the operation
            // unchanged, while a plain class with an Authorize method marks it.
            if (l_metodo.MemberType == MemberTypes.Method)
            {
                l_tieneAtributoAutorizacion = l_metodo.ReflectedType.GetCustomAttributes(true).OfType<AuthorizeAttribute>().Any();
                if (l_tieneAtributoAutorizacion) l_tieneAtributoAutorizacion = !l_metodo.GetCustomAttributes(true).OfType<AllowAnonymousAttribute>().Any();
                else l_tieneAtributoAutorizacion = l_metodo.GetCustomAttributes(true).OfType<AuthorizeAttribute>().Any();
            }

            if (!l_tieneAtributoAutorizacion) return;

            // The Any checks leave existing 401 and 403 entries, and their descriptions,
            // untouched.
            if (!p_operacion.Responses.Any(r => r.Key == ((int) HttpStatusCode.Unauthorized).ToString()))
                p_operacion.Responses.Add(((int) HttpStatusCode.Unauthorized).ToString(), new OpenApiResponse
                {
                    Description = "No autorizado"
                });

            if (!p_operacion.Responses.Any(r => r.Key == ((int) HttpStatusCode.Forbidden).ToString()))
                p_operacion.Responses.Add(((int) HttpStatusCode.Forbidden).ToString(), new OpenApiResponse
                {
                    Description = "Prohibido"
                });

            // Replaces any Security list already set on the operation.
            p_operacion.Security = new List<OpenApiSecurityRequirement>
            {
                new OpenApiSecurityRequirement
                {
                    {
                        // Because Reference is set, Microsoft.OpenApi serializes this scheme as a
                        // $ref to a "Bearer" security scheme in the document's components, so the
                        // inline fields are not written out. The empty list is the scope list,
                        // which is empty for HTTP bearer schemes.
                        new OpenApiSecurityScheme
                        {
                            Scheme = "bearer",
                            BearerFormat = "JWT",
                            Name = "Authorization",
                            In = ParameterLocation.Header,
                            Type = SecuritySchemeType.Http,
                            Description = "Introduzca su token de autorización.",
                            Reference = new OpenApiReference
                            {
                                Id = "Bearer",
                                Type = ReferenceType.SecurityScheme
                            }
                        },
                        new List<string>()
                    }
                }
            };
        }
    }
}
