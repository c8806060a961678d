/*
 * Registers Swashbuckle document generation for every API version, using options set up in code
 * before services are built. Usa stores an OpcionesDeDocumentacion and starts an empty filter
 * list, IncluyeFiltro and QuitaFiltro edit that list, and Configura hands everything to
 * AddSwaggerGen. Inside the options callback, each version group gets its own document and XML
 * comment files from the configured folder are loaded. A bearer JWT scheme and fixed operation
 * filters are also added, then the stored document filters are appended, and NombreDeEsquema
 * computes the schema ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrazo.Api.Atributos;
using Dalrazo.Api.Filtros;
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Configuraciones
{
    /// <summary>
    /// Opciones de inyección para la documentación de una API
    /// </summary>
    public class OpcionesDeInyeccionDeDocumentacion : IOpcionesDeInyeccion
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
        /// <param name="p_opciones"></param>
        public void Usa(ref OpcionesDeDocumentacion p_opciones)
        {
            // Replacing the configuration discards any filters added earlier, so filters must be
            // added after the last call to Usa. The options object is kept by reference, so
            // property changes made before Configura runs are still seen.
            configuracion = new ConfiguracionSwagger(ref p_opciones);
        }

        public void IncluyeFiltro<T>(params object[] p_argumentos)
            where T : IDocumentFilter
        {
            // Calling this before Usa, or after Quita, throws instead of keeping the filter for
            // later.
            if (configuracion == null)
            {
                throw new InvalidOperationException("No se ha establecido ninguna configuración a la que añadir un filtro");
            }

            configuracion.IncluyeFiltro<T>(p_argumentos);
        }

        public void QuitaFiltro<T>()
            where T : IDocumentFilter
        {
            if (configuracion == null)
            {
                throw new InvalidOperationException("No se ha establecido ninguna configuración a la que quitar un filtro");
            }

            configuracion.QuitaFiltro<T>();
        }

        internal void Configura(IServiceCollection p_servicios)
        {
            // Without Usa, no Swagger generator is registered at all.
            if (configuracion == null)
            {
                return;
            }

            configuracion.Configura(p_servicios);
        }

        private class ConfiguracionSwagger : IConfiguracion
        {
            private readonly OpcionesDeDocumentacion opciones;
            private readonly List<IFiltro> filtros = new List<IFiltro>();

            public ConfiguracionSwagger(ref OpcionesDeDocumentacion p_opciones)
            {
                this.opciones = p_opciones;
            }

            public void IncluyeFiltro<T>(params object[] p_argumentos)
                where T : IDocumentFilter
            {
                filtros.Add(new Filtro<T>(p_argumentos));
            }

            public void QuitaFiltro<T>()
                where T : IDocumentFilter
            {
                // Matches are copied to a list first because removing from filtros while the Where
                // query is still enumerating it would throw. Every entry for exactly T is removed,
                // whatever its arguments.
                List<IFiltro> v_filtros = filtros.Where(c => c is Filtro<T>).ToList();

                foreach (IFiltro c in v_filtros)
                {
                    filtros.Remove(c);
                }
            }

            public void Configura(IServiceCollection p_servicios)
            {
                if (!opciones.Habilitada)
                {
                    return;
                }

                // The body runs when the generator options are first resolved, not here. The
                // temporary provider built from p_servicios serves only to list the API versions
                // and is disposed at the end of the callback.
                p_servicios.AddSwaggerGen(p_opcionesDeSwaggerGen =>
                {
                    p_opcionesDeSwaggerGen.UseOneOfForPolymorphism();

                    using ServiceProvider v_proveedorDeServicios = p_servicios.BuildServiceProvider();

                    // An embedded resource ending in Descripcion.md, when the entry assembly has
                    // one, takes precedence over opciones.Descripcion.
                    String? v_descripcion = ExtraeDescripcionDelApi(System.Reflection.Assembly.GetEntryAssembly()!);

                    var v_proveedorDeVersion = v_proveedorDeServicios.GetRequiredService<IApiVersionDescriptionProvider>();
                    foreach (var c in v_proveedorDeVersion.ApiVersionDescriptions)
                    {
                        // One document per version group, named and versioned by the group name
                        // such as "v1", which matches the endpoints the UI setup lists.
                        p_opcionesDeSwaggerGen.SwaggerDoc(
                            c.GroupName,
                            new OpenApiInfo
                            {
                                Title = opciones.Titulo,
                                Description = v_descripcion ?? opciones.Descripcion,
                                Version = c.GroupName
                            });
                    }

                    // Se leen los ficheros de documentación *.xml de la ruta configurada
                    string[] v_ficherosDeDocumentacion = Array.Empty<string>();
                    try
                    {
                        // A missing folder leaves the list empty, so the API is documented without
                        // XML comments; other IO errors still propagate.
                        v_ficherosDeDocumentacion = Directory.GetFiles(opciones.Ruta, "*.xml");
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                    }

                    foreach (string v_fichero in v_ficherosDeDocumentacion)
                    {
                        p_opcionesDeSwaggerGen.IncludeXmlComments(v_fichero, true);
                    }

                    var v_securityScheme = new OpenApiSecurityScheme()
                    {
                        Scheme = "bearer",
                        BearerFormat = "JWT",
                        Name = "Authorization",
                        Type = SecuritySchemeType.Http,
                        Reference = new OpenApiReference
                        {
                            Id = "Bearer",
                            Type = ReferenceType.SecurityScheme
                        }
                    };

                    // The scheme is registered under its reference id "Bearer", the id by which
                    // operations can refer to it.
                    p_opcionesDeSwaggerGen.AddSecurityDefinition(v_securityScheme.Reference.Id, v_securityScheme);

                    // Filtros propios
                    p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionVerificaAutorizacion>();
                    p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionEnlaceDocumentacion>();
                    p_opcionesDeSwaggerGen.OperationFilter<FiltroDeOperacionEliminaTipoDeContenidoTexto>();
                    p_opcionesDeSwaggerGen.OperationFilter<DocIDbConnectionFilter>();

                    // Document filters added through IncluyeFiltro are appended in the order they
                    // were added, each with the arguments it was given.
                    foreach (FilterDescriptor c in filtros.Select(f => f.DameDescriptor()))
                    {
                        p_opcionesDeSwaggerGen.DocumentFilterDescriptors.Add(c);
                    }

                    p_opcionesDeSwaggerGen.CustomSchemaIds(NombreDeEsquema);

                    p_opcionesDeSwaggerGen.IgnoreObsoleteActions();
                    p_opcionesDeSwaggerGen.IgnoreObsoleteProperties();
                });
            }

            /// <summary>
            /// Precedence: EsquemaAttribute name, then DataContract Name, then the CLR type name (with
            /// its generic arguments).
            /// </summary>
            private string NombreDeEsquema(Type p_tipo)
            {
                var v_atributoEsquema = p_tipo.GetCustomAttribute<EsquemaAttribute>();
                if (v_atributoEsquema != null && v_atributoEsquema.Nombre != null)
                {
                    return v_atributoEsquema.Nombre;
                }

                var v_atributoSerializacion = p_tipo.GetCustomAttribute<System.Runtime.Serialization.DataContractAttribute>();
                if (v_atributoSerializacion != null && v_atributoSerializacion.Name != null)
                {
                    return v_atributoSerializacion.Name;
                }

                // Each closed generic type gets its own id, built from the ids of its arguments.
                if (p_tipo.IsConstructedGenericType)
                {
                    // The arity suffix is cut at the backtick and the arguments' ids are joined:
                    // List<Pedido> gives "ListDePedido" and Dictionary<String, Int32> gives
                    // "DictionaryDeStringYInt32". Each argument goes through the same precedence,
                    // so an argument with an attribute contributes its attribute name.
                    return p_tipo.Name.Split('`')[0] + "De" + String.Join("Y", p_tipo.GetGenericArguments().Select(NombreDeEsquema));
                }

                return p_tipo.Name;
            }

            private String? ExtraeDescripcionDelApi(System.Reflection.Assembly p_ensamblado)
            {
                // Only the first resource whose name ends in Descripcion.md, compared without
                // case, is read, as UTF-8; null means there is no such resource.
                String? v_nombreRecurso = p_ensamblado.GetManifestResourceNames().Where(p_nombreDeRecurso => p_nombreDeRecurso.EndsWith("Descripcion.md", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                String? v_descripcion = null;

                if (v_nombreRecurso is not null)
                {
                    using System.IO.Stream v_streamDelRecurso = p_ensamblado.GetManifestResourceStream(v_nombreRecurso);
                    using System.IO.StreamReader v_lectorDeRecurso = new(v_streamDelRecurso, System.Text.Encoding.UTF8);
                    v_descripcion = v_lectorDeRecurso.ReadToEnd();
                }

                return v_descripcion;
            }
        }

        public interface IConfiguracion
        {
            void IncluyeFiltro<T>(params object[] arguments)
                where T : IDocumentFilter;

            void QuitaFiltro<T>()
                where T : IDocumentFilter;
            void Configura(IServiceCollection p_servicios);
        }

        private interface IFiltro
        {
            FilterDescriptor DameDescriptor();
        }

        /// <summary>
        /// Remembers the filter type and the arguments for creating it until Configura turns them
        /// into a FilterDescriptor.
        /// </summary>
        private class Filtro<T> : IFiltro
            where T : IDocumentFilter
        {
            public Filtro(object[] p_argumentos)
            {
                Argumentos = p_argumentos;
            }

            public object[] Argumentos { get; }

            public FilterDescriptor DameDescriptor()
            {
                FilterDescriptor v_descriptor = new FilterDescriptor();
                v_descriptor.Type = typeof(T);
                v_descriptor.Arguments = Argumentos;

                return v_descriptor;
            }
        }
    }
}
