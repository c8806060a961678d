/*
 * Attribute for one method that holds a description and a URL, both fixed at construction and
 * exposed read-only; AllowMultiple is false, so each method carries at most one.
 */
using System;

namespace Dalrazo.Api.Atributos
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class EnlaceDocumentacionAttribute : Attribute
    {
        private readonly String descripcion;
        private readonly String url;

        public String Descripcion
        {
            get { return descripcion; }
        }

        public String Url
        {
            get { return url; }
        }

        public EnlaceDocumentacionAttribute(String p_descripcion, String p_url)
        {
            this.descripcion = p_descripcion;
            this.url = p_url;
        }
    }
}
