/*
 * Swagger operation filter for actions that take an IDbConnection parameter: it documents a
 * required ssid header, strips the parameters generated for the connection object, and adds a 401
 * response.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros
{
    internal class DocIDbConnectionFilter : IOperationFilter
    {
        public void Apply ( OpenApiOperation operation, OperationFilterContext context )
        {
            var l_parametros = context.ApiDescription.ActionDescriptor.Parameters;
            // Only the first parameter assignable to IDbConnection is considered, and actions
            // without one are left untouched.
            var l_parametroIDbConnection = l_parametros.FirstOrDefault(p_parametro => typeof(IDbConnection).IsAssignableFrom(p_parametro.ParameterType));

            if (l_parametroIDbConnection != null)
            {
                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = "ssid",
                    In = ParameterLocation.Header,
                    AllowEmptyValue = false,
                    Schema = new OpenApiSchema
                    {
                        Type = "string($sid)"
                    },
                    Description = "Id de sesión obtenido en el método de inicio de sesión."
                });

                // Drops parameters named after the connection parameter followed by a dot,
                // ignoring case, so a parameter "conexion" removes "conexion.ConnectionString".
                // ToArray snapshots the matches so the removals do not alter the sequence being
                // iterated.
                foreach (var l_conexion in operation.Parameters.Where(p_parametro => p_parametro.Name.StartsWith(l_parametroIDbConnection.Name + ".", StringComparison.OrdinalIgnoreCase)).ToArray())
                    operation.Parameters.Remove(l_conexion);

                if (!operation.Responses.ContainsKey("401"))
                    operation.Responses.Add("401", new OpenApiResponse
                    {
                        Description = "No autorizado."
                    });
            }
        }
    }
}
