// Stand-in for MvcContrib's XmlResult: writes an object through XmlSerializer as text/xml.
using System.Web.Mvc;
using System.Xml.Serialization;

namespace MvcContrib.ActionResults
{
    public class XmlResult : ActionResult
    {
        private readonly object objectToSerialize;

        public XmlResult(object objectToSerialize)
        {
            this.objectToSerialize = objectToSerialize;
        }

        /// <summary>
        /// The object's own namespace declarations (an [XmlNamespaceDeclarations] member) and XmlRoot
        /// attribute decide the shape of the document.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            if (objectToSerialize == null)
                return;
            var response = context.HttpContext.Response;
            response.ContentType = "text/xml";
            new XmlSerializer(objectToSerialize.GetType()).Serialize(response.Output, objectToSerialize);
        }
    }
}
