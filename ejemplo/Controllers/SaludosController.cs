using Dalrazo.Api.Atributos;
using Microsoft.AspNetCore.Mvc;

namespace Ejemplo.Controllers
{
    /// <summary>
    /// Saludos en dos versiones del API
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [ApiVersion("2.0")]
    [Route("saludos")]
    [ExtensionOpenApi("x-apigen-titulo", "Saludos")]
    public class SaludosController : ControllerBase
    {
        /// <summary>
        /// Saluda en la versión 1.0
        /// </summary>
        [HttpGet]
        [MapToApiVersion("1.0")]
        [EnlaceDocumentacion("Guía de saludos", "https://ejemplo.example/saludos")]
        public String Saluda()
        {
            return "Hola";
        }

        /// <summary>
        /// Saluda en la versión 2.0
        /// </summary>
        [HttpGet]
        [MapToApiVersion("2.0")]
        public String SaludaV2()
        {
            return "Hola, versión 2.0";
        }
    }
}
