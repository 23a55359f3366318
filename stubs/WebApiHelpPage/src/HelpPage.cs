// Stand-in for the Web API help-page template code (Microsoft.AspNet.WebApi.HelpPage, a source package that a
// PackageReference does not add): only what HelpPageConfig calls. The help page itself is HelpController.cs with Views/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.XPath;

namespace SolriVex.Service.Areas.HelpPage
{
    /// <summary>A sample shown as plain text.</summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }

        public string Text { get; }

        public override string ToString() => Text;
    }

    /// <summary>Reads API documentation from the compiler's XML documentation file.</summary>
    public class XmlDocumentationProvider : IDocumentationProvider
    {
        private readonly XPathNavigator _documentNavigator;

        public XmlDocumentationProvider(string documentPath)
        {
            if (documentPath == null)
                throw new ArgumentNullException(nameof(documentPath));
            _documentNavigator = new XPathDocument(documentPath).CreateNavigator();
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return Summary("T:" + controllerDescriptor.ControllerType.FullName);
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Summary(MemberName(actionDescriptor));
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            var node = MemberNode(MemberName(parameterDescriptor.ActionDescriptor));
            return node?.SelectSingleNode($"param[@name='{parameterDescriptor.ParameterName}']")?.Value.Trim();
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return MemberNode(MemberName(actionDescriptor))?.SelectSingleNode("returns")?.Value.Trim();
        }

        private string Summary(string memberName)
        {
            return MemberNode(memberName)?.SelectSingleNode("summary")?.Value.Trim();
        }

        private XPathNavigator MemberNode(string memberName)
        {
            return memberName == null ? null : _documentNavigator.SelectSingleNode($"/doc/members/member[@name='{memberName}']");
        }

        // "M:Namespace.Type.Method(Param.Type,...)" as the compiler writes it (generic parameters left out).
        private static string MemberName(HttpActionDescriptor actionDescriptor)
        {
            if (!(actionDescriptor is ReflectedHttpActionDescriptor reflected))
                return null;
            var method = reflected.MethodInfo;
            var parameters = method.GetParameters();
            string name = $"M:{method.DeclaringType.FullName}.{method.Name}";
            return parameters.Length == 0 ? name : name + "(" + string.Join(",", parameters.Select(p => p.ParameterType.FullName)) + ")";
        }
    }

    public static class HelpPageConfigurationExtensions
    {
        private const string SampleKey = "MS_HelpPageSamplesForMediaType";

        public static void SetDocumentationProvider(this HttpConfiguration config, IDocumentationProvider documentationProvider)
        {
            config.Services.Replace(typeof(IDocumentationProvider), documentationProvider);
        }

        /// <summary>Records the sample to show for every action that supports the media type.</summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            var samples = (Dictionary<MediaTypeHeaderValue, object>)config.Properties.GetOrAdd(SampleKey, k => new Dictionary<MediaTypeHeaderValue, object>());
            samples[mediaType] = sample;
        }
    }
}
