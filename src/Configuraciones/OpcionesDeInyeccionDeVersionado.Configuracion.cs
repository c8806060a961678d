using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Api.Configuraciones
{
    public partial class OpcionesDeInyeccionDeVersionado
    {
        private partial class Configuracion
        {
            /// <summary>
            /// La versión se lee de la cabecera api-version; sin ella se usa la 1.0
            /// </summary>
            private void IncluyeVersionado(IServiceCollection p_servicios)
            {
                p_servicios.AddApiVersioning(p_opciones =>
                {
                    p_opciones.DefaultApiVersion = new ApiVersion(1, 0);
                    p_opciones.AssumeDefaultVersionWhenUnspecified = true;
                    p_opciones.ReportApiVersions = true;
                    p_opciones.ApiVersionReader = new HeaderApiVersionReader("api-version");
                });

                // Los grupos se llaman v1, v2..., un documento por versión
                p_servicios.AddVersionedApiExplorer(p_opciones =>
                {
                    p_opciones.GroupNameFormat = "'v'VVV";
                });
            }
        }
    }
}
