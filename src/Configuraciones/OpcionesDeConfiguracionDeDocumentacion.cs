/*
 * Holds the choice, made before the application runs, of whether to serve the Swagger documents
 * and Swagger UI, and applies that choice to the request pipeline. Usa records an optional script
 * and stylesheet, and Quita forgets them. Configura does nothing until Usa has been called. When
 * applied, the inner Configuracion reads the API version descriptions and OpcionesDeDocumentacion
 * from the application services and publishes one document per version group.
 */
using System;
using System.Collections.Generic;
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Api.Configuraciones
{
    /// <summary>
    /// Opciones de configuración para la documentación de una API
    /// </summary>
    public class OpcionesDeConfiguracionDeDocumentacion : IOpcionesDeConfiguracion
    {
        private IConfiguracion? configuracion;
            
        /// <summary>
        /// Quita la configración actual de la documentación de la API
        /// </summary>
        public void Quita()
        {
            configuracion = null;
        }

        /// <summary>
        /// Añade el uso de la interfaz de documentación
        /// </summary>
        /// <param name="p_script"></param>
        /// <param name="p_css"></param>
        public void Usa(String? p_script = null, String? p_css = null)
        {
            configuracion = new Configuracion(p_script, p_css);
        }

        /// <summary>
        /// Called while the pipeline is built; a later Usa or Quita does not touch middleware that
        /// has already been added.
        /// </summary>
        internal void Configura(IApplicationBuilder p_aplicacion)
        {
            if (configuracion == null)
            {
                return;
            }

            configuracion.Configura(p_aplicacion);
        }

        private class Configuracion : IConfiguracion
        {
            private readonly String script;
            private readonly String css;

            public Configuracion(String p_script, String p_css)
            {
                this.script = p_script;
                this.css = p_css;
            }

            public void Configura(IApplicationBuilder p_aplicacion)
            {
                // Both services must already be registered, otherwise GetRequiredService throws.
                var v_proveedorDeVersion = p_aplicacion.ApplicationServices.GetRequiredService<IApiVersionDescriptionProvider>();
                var v_opcionesDeDocumentacion = p_aplicacion.ApplicationServices.GetRequiredService<IOptions<OpcionesDeDocumentacion>>().Value;

                ConfiguraDocumentacion(p_aplicacion, v_proveedorDeVersion, v_opcionesDeDocumentacion);
            }

            private void ConfiguraDocumentacion(IApplicationBuilder app, IApiVersionDescriptionProvider p_proveedorDeVersion, OpcionesDeDocumentacion p_opcionesDeDocumentacion)
            {
                if (!p_opcionesDeDocumentacion.Habilitada)
                {
                    return;
                }

                // The document name stays as a placeholder that Swashbuckle fills in; spaces are
                // dropped and the title is lowercased, so the title "Mi Api" gives
                // "doc/{documentName}/miapi.yaml".
                String v_plantilla = "doc/{documentName}/" + p_opcionesDeDocumentacion.Titulo.Replace(" ", "").ToLower() + ".yaml";

                app.UseSwagger(p_opciones =>
                {
                    // With RutaUI "docs" the route becomes "docs/doc/{documentName}/miapi.yaml";
                    // an empty RutaUI serves the documents from the root.
                    p_opciones.RouteTemplate = String.IsNullOrEmpty(p_opcionesDeDocumentacion.RutaUI) ?
                        v_plantilla : $"{p_opcionesDeDocumentacion.RutaUI}/{v_plantilla}";

                    p_opciones.PreSerializeFilters.Add((p_documento, p_peticionHttp) =>
                    {
                        if (!p_peticionHttp.Headers.ContainsKey("X-Forwarded-Host"))
                        {
                            return;
                        }

                        var v_urlServidor = $"{p_peticionHttp.Headers["X-Forwarded-Proto"]}://" +
                            $"{p_peticionHttp.Headers["X-Forwarded-Host"]}/" +
                            $"{p_peticionHttp.Headers["X-Forwarded-Prefix"]}";

                        p_documento.Servers = new List<OpenApiServer>()
                            {
                                new OpenApiServer()
                                {
                                    Url = v_urlServidor
                                }
                            };
                    });
                });
                app.UseSwaggerUI(p_opciones =>
                {
                    foreach (ApiVersionDescription c in p_proveedorDeVersion.ApiVersionDescriptions)
                    {
                        String? v_nombreDeDocumento = c.GroupName;

                        // Each version group gets one entry whose path fills the placeholder, e.g.
                        // group "v1" gives "doc/v1/miapi.yaml" labelled "V1". The path has no
                        // RutaUI prefix because it is resolved relative to the UI page served
                        // under RutaUI.
                        p_opciones.SwaggerEndpoint(
                            v_plantilla.Replace("{documentName}", v_nombreDeDocumento),
                            v_nombreDeDocumento.ToUpperInvariant());
                    }

                    p_opciones.RoutePrefix = p_opcionesDeDocumentacion.RutaUI;
                    p_opciones.DocumentTitle = p_opcionesDeDocumentacion.Titulo;
                    p_opciones.DisplayRequestDuration();
                    p_opciones.EnableDeepLinking();
                    p_opciones.EnableFilter();
                    p_opciones.ShowCommonExtensions();
                    p_opciones.EnableValidator("https://online.swagger.io/validator");

                    // The stylesheet and script are injected only when given, so Usa() with no
                    // arguments leaves the standard UI.
                    if (!String.IsNullOrEmpty(css))
                    {
                        p_opciones.InjectStylesheet(css, "screen");
                    }

                    if (!String.IsNullOrEmpty(script))
                    {
                        p_opciones.InjectJavascript(script, "text/javascript");
                    }
                });
            }
        }

        private interface IConfiguracion
        {
            void Configura(IApplicationBuilder p_aplicacion);
        }
    }

}
