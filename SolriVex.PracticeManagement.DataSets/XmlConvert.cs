using System.IO;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.DataSets.XML
{
    /// <summary>Objects to and from XML text (XmlSerializer), for values kept in a text column.</summary>
    public static class XmlConvert
    {
        public static string SerializeObject<T>(T value, XmlConvertSerializeSettings settings)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        public static T DeserializeObject<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }

    /// <summary>Options of XmlConvert.SerializeObject; its callers pass none (null: the XmlSerializer defaults).</summary>
    public class XmlConvertSerializeSettings
    {
    }
}
