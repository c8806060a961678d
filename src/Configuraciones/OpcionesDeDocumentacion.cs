/*
 * Documentation settings: Ruta is the folder searched for XML comment files, and RutaUI is the UI
 * prefix, empty by default.
 */
using System;

namespace Dalrazo.Api.Configuraciones
{
    public class OpcionesDeDocumentacion
    {
        public Boolean Habilitada { get; set; }
        public String Titulo { get; set; }
        public String Descripcion { get; set; }
        public String Ruta { get; set; }

        public String RutaUI { get; set; } = "";
    }
}
