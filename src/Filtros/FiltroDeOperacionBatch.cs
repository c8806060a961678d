/*
 * Document filter that adds a hand-built POST /batch operation to the OpenAPI document under a
 * "SolicitudesPorLotes" tag. The operation carries a Markdown description of the multipart request
 * and response format, plus example bodies. The tag is added only when the document lacks one with
 * that name, and otherwise the existing tag is reused. The whole path item is built in one object
 * initializer and then added to Paths, so the document gains exactly one new route.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Dalrazo.Api.Filtros
{
    public class FiltroDeOperacionBatch : IDocumentFilter
    {
        /// <summary>
        /// Apply changes p_documento in place and never reads p_contexto, so the added tag and
        /// operation are the same for every document this filter runs on.
        /// </summary>
        public void Apply ( OpenApiDocument p_documento, DocumentFilterContext p_contexto )
        {
            // The candidate tag carries a description and an x-apigen-titulo extension with the
            // display title. It only ends up in the document when no tag with the same name exists
            // yet.
            var l_tag = new OpenApiTag
            {
                Name = "SolicitudesPorLotes",
                Description = "Realiza multiples solicitudes como una única.",
                Extensions = new Dictionary<string, Microsoft.OpenApi.Interfaces.IOpenApiExtension>
                {
                    ["x-apigen-titulo"] = new Microsoft.OpenApi.Any.OpenApiString("Solicitudes por lotes")
                }
            };

            // When the tag already exists, the existing object replaces the candidate, so the
            // operation's Tags list points at the document's own tag and the candidate's
            // description and extension are discarded. SingleOrDefault throws if the document
            // holds two tags with that name.
            if (!p_documento.Tags.Any(p_tag => p_tag.Name == l_tag.Name)) p_documento.Tags.Add(l_tag);
            else l_tag = p_documento.Tags.SingleOrDefault(p_tag => p_tag.Name == l_tag.Name);

            // The path item has only a POST operation, with operationId "batch". Its request body
            // is declared as multipart/mixed with a three-part sample: each part starts with
            // Content-Type application/http; msgtype=request and holds a full HTTP request, and
            // the boundary followed by two dashes closes the body. The 200 response is declared as
            // multipart/batch with a sample listing one response per request part, in the same
            // order. The request sample is set as the schema example, while the response sample is
            // set directly on the media type, and each sample uses its own boundary value.
            var l_ruta = new OpenApiPathItem
            {
                Summary = "Solicitudes por lotes",
                Description = "Realiza multiples solicitudes como una única.",
                Operations = new Dictionary<OperationType, OpenApiOperation>
                {
                    [OperationType.Post] = new OpenApiOperation
                    {
                        OperationId = "batch",
                        Summary = "Solicitudes por lotes",
                        Description =
@"Permite realizar multiples peticiones como una única con el objeto de reducir el número de conexiones HTTP.

### Formato de una solicitud por lotes

Una solicitud por lotes es aquella que contiene varias solicitudes utilizando el tipo de contenido `multipart/mixed` con un parámetro `boundary`.

```
Content-Type: multipart/mixed; boundary=<limite de encapsulación>
```

Su cuerpo se divide en tantas partes como solicitudes combine, cada una de ellas delimitada por el límite de encapsulación. El límite de encapsulación se especifica en cada parte como una línea compuesta de únicamente dos guiones ('-') seguido del valor indicado en el parámetro `boundary`. 

```
--<limite de encapsulacion>
```

Luego, cada parte empieza con su propia cabecera `Content-Type` `application/http` con el parámetro `msgtype` con el valor `request`

```
Content-type: application/http; msgtype=request
```

A su vez cada parte es una solicitud HTTP completa con su propio verbo, URL, cabeceras y cuerpo. 

```
GET /tipos-pedido-venta/GRP?pagina=1&elementos=4 HTTP/1.1
Host: localhost:5101
```

### Respuesta de una solicitud por lotes

La respuesta de una solicitud por lotes es una unica respuesta HTTP con un tipo de contenido `multipart/batch` con su correspondiente parámetro `boundary`. 

Cada parte es una respuesta a una de las solicitudes en la solicitud por lotes, en el mismo orden que las solicitudes y al igual que en el cuerpo de la solicitud, viene delimitado por una línea con dos guiones ('-') seguidos del límite de encapsulación definido en el parámetro `boundary` de la cabecera `Content-Type` de la respuesta.

Del mismo modo en el que cada una de las partes de la solicitud eran solicitudes completas, cada parte de la respuesta contiene una respuesta HTTP completa, incluyendo un código de estado, unas cabeceras y un cuerpo. Y al igual que las partes de la petición, cada parte de la respuesta se inicia con una cabecera `Content-Type` con valor `application/http` y un parámetro `msgtype` con valor `request`.

### Finalización

Por ultimo, el cuerpo de toda petición por lotes debe terminar con una línea con dos guiones ('-'), el límite de encapsulación y otros dos guiones ('-')",
                        Tags = new List<OpenApiTag>
                        {
                            l_tag
                        },
                        RequestBody = new OpenApiRequestBody
                        {
                            Content = new Dictionary<string, OpenApiMediaType>
                            {
                                ["multipart/mixed"] = new OpenApiMediaType
                                {
                                    Schema = new OpenApiSchema
                                    {
                                        Example = new Microsoft.OpenApi.Any.OpenApiString(@"--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1
Content-Type: application/http; msgtype=request

PATCH /usuarios/dChiAaLVbCBElVUh HTTP/1.1
Host: localhost:5101
Content-Type: application/json; charset=utf-8
Content-Length: 185

[{""op"":""test"",""path"":""/tip_user"",""value"":""A""},{""op"":""replace"",""path"":""/tip_user"",""value"":""C""},{""op"":""test"",""path"":""/xxx_cod"",""value"":""1""},{""op"":""replace"",""path"":""/xxx_cod"",""value"":""1""}]

--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1
Content-Type: application/http; msgtype=request

GET /tipos-pedido-venta/GRP?pagina=1&elementos=4 HTTP/1.1
Host: localhost:5101

--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1
Content-Type: application/http; msgtype=request

GET /xxx HTTP/1.1
Host: localhost:5101

--batch_e3b6819b-13c3-43bb-85b2-24b14122fed1--")
                                    }
                                }
                            }
                        },
                        Responses = new OpenApiResponses
                        {
                            ["200"] = new OpenApiResponse
                            {
                                Description = "Respuestas de cada solicitud",
                                Content = new Dictionary<string, OpenApiMediaType>
                                {
                                    ["multipart/batch"] = new OpenApiMediaType
                                    {
                                        Example = new Microsoft.OpenApi.Any.OpenApiString(@"--059101e3-4c06-48d8-94db-a5bb1f38eae5
Content-Type: application/http; msgtype=response

HTTP/1.1 200 OK
Content-Language: es-ES
Content-Type: application/json; charset=utf-8
api-supported-versions: 1.0

{""id"":""dChiAaLVbCBElVUh"",""email"":""usuario@ejemplo.example"",""tip_user"":""C"",""xxx_cod"":1,""nombre"":""Cliente Nacional Ejemplo (CNE)"",""empgrupo_cod"":""GRP"",""empgrupo_nom"":""GRUPO EJEMPLO, S.A."",""emp_cod"":""DEMO"",""emp_nom"":""GRUPO EJEMPLO ( GRP - DEMO )"",""idiomas_cod"":""ING"",""idiomas_des"":""INGLES"",""idioma"":""en-GB""}
--059101e3-4c06-48d8-94db-a5bb1f38eae5
Content-Type: application/http; msgtype=response

HTTP/1.1 200 OK
Content-Language: es-ES
Content-Type: application/json; charset=utf-8
api-supported-versions: 1.0

[{""cod"":""*REV"",""descrip"":""Pedido de Revisiones""},{""cod"":""AGT"",""descrip"":""pedidos""},{""cod"":""ESPPED"",""descrip"":""Tipo de pedido especial""},{""cod"":""GEN03"",""descrip"":""generación auto. 03""}]
--059101e3-4c06-48d8-94db-a5bb1f38eae5
Content-Type: application/http; msgtype=response

HTTP/1.1 404 Not Found
Content-Language: es-ES


--059101e3-4c06-48d8-94db-a5bb1f38eae5--
")
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // Paths is a dictionary keyed by route, so Add throws ArgumentException if "/batch" is
            // already present, for instance when this filter is registered twice or another
            // operation already uses that route.
            p_documento.Paths.Add("/batch", l_ruta);
        }
    }
}
