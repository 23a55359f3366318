using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Options = SolriVex.SearchProviders.XDocumentExtensions.CreateXElementOptions;

namespace SolriVex.SearchProviders.Tests
{
    public class SearchRequestInputTests
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        private static readonly XNamespace Orders = "http://provider.example/orders";

        [Fact]
        public void ReturnJSON_nests_dotted_keys_makes_arrays_of_indexed_ones_and_prefixes_the_type()
        {
            var json = JObject.Parse(new ProcessSearchRequestInput().ReturnJSON(new Dictionary<string, string>
            {
                { "request.$type", "TitleSearch" }, { "request.reference", "M1" },
                { "request.titles[0].volume", "10" }, { "request.titles[0].folio", "20" }, { "request.titles[1].volume", "11" },
                { "requestor", "JS" },
            }, "Provider.Models"));

            Assert.Equal("Provider.Models.TitleSearch", (string)json["request"]["$type"]);
            Assert.Equal("M1", (string)json["request"]["reference"]);
            Assert.Equal(new[] { "10", "11" }, json["request"]["titles"].Select(t => (string)t["volume"]));
            Assert.Equal("20", (string)json["request"]["titles"][0]["folio"]);
            Assert.Equal("JS", (string)json["requestor"]);
        }

        [Fact]
        public void GetSoapRequestElement_builds_the_envelope_with_nested_elements_arrays_lists_and_nil()
        {
            var envelope = XDocumentExtensions.GetSoapRequestElement(new Dictionary<string, object>
            {
                { "Order.Reference", "M1" }, { "Order.Note", null }, { "Order.Customer.Name", "Jones" },
                { "Order.Items[0].Code", "A" }, { "Order.Items[0].Part.Size", "S" }, { "Order.Items[1].Code", "B" }, { "Order.Codes", new[] { "x", "y" } },
            }, "PlaceOrder", Orders.NamespaceName,
                Options.NilAttributeForNullValue | Options.SerializationArrayNamespaceForArrays | Options.CreateListItemsAsSeparateXmlElements);

            Assert.Equal(Soap + "Envelope", envelope.Name);
            var order = envelope.Element(Soap + "Body").Element(Orders + "PlaceOrder").Element(Orders + "Order");
            Assert.Equal("M1", (string)order.Element(Orders + "Reference"));
            Assert.Equal("true", (string)order.Element(Orders + "Note").Attribute(Xsi + "nil"));
            Assert.Equal("Jones", (string)order.Element(Orders + "Customer").Element(Orders + "Name"));
            Assert.Equal(new[] { "A", "B" }, order.Elements(Orders + "Items").Select(i => (string)i.Element(Arrays + "Code")));
            Assert.Equal("S", (string)order.Element(Orders + "Items").Element(Orders + "Part").Element(Orders + "Size"));
            Assert.Equal(new[] { "x", "y" }, order.Elements(Arrays + "Codes").Select(c => (string)c));
        }

        [Fact]
        public void GetSoapRequestElement_takes_many_nested_siblings_within_the_depth_limit()
        {
            var input = "ABCDEFG".ToDictionary(c => "Order." + c + ".Value", c => (object)c.ToString());

            var order = XDocumentExtensions.GetSoapBodyRequestElement(input, "PlaceOrder", Orders.NamespaceName, Options.None)
                .Element(Orders + "PlaceOrder").Element(Orders + "Order");

            Assert.Equal("ABCDEFG".Select(c => c.ToString()), order.Elements().Select(e => (string)e.Element(Orders + "Value")));
        }

        [Fact]
        public void Replies_are_read_as_xml_and_text_that_is_not_xml_gives_an_empty_root()
        {
            Assert.Equal("<Root />", XDocumentExtensions.TryParseXDocument("not xml").Root.ToString());
            Assert.Equal("Complete", (string)XDocumentExtensions.TryParseXDocument("<Reply><Status>Complete</Status></Reply>").Root.Element("Status"));

            var reply = Message.CreateMessage(MessageVersion.Soap11, "Reply", XmlReader.Create(new StringReader("<Reply xmlns='urn:x'><Status>Complete</Status></Reply>")));
            Assert.Equal("Complete", (string)XDocumentExtensions.TryParseMessageToXDocument(reply).Root.Element((XNamespace)"urn:x" + "Status"));
        }
    }
}
