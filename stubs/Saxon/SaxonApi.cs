// Stand-in for the Saxon XSLT processor API (Saxon.Api), which no package registry serves.
// Only the members the program calls; the transformation is handed on to System.Xml.Xsl
// (XslCompiledTransform, XSLT 1.0).
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Saxon.Api
{
    /// <summary>
    /// Compile loads the stylesheet file into an XslCompiledTransform, SetParameter gathers values
    /// in an XsltArgumentList, and Run transforms the XPathDocument built by DocumentBuilder into
    /// the stream given to the Serializer.
    /// </summary>
    public class Processor
    {
        public DocumentBuilder NewDocumentBuilder() => new DocumentBuilder();

        public XsltCompiler NewXsltCompiler() => new XsltCompiler();

        public Serializer NewSerializer() => new Serializer();
    }

    public class DocumentBuilder
    {
        public XdmNode Build(XmlReader reader) => new XdmNode(new XPathDocument(reader));
    }

    public class XsltCompiler
    {
        public XsltExecutable Compile(Uri stylesheet)
        {
            var transform = new XslCompiledTransform();
            transform.Load(stylesheet.LocalPath);
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private readonly XslCompiledTransform transform;

        internal XsltExecutable(XslCompiledTransform transform) { this.transform = transform; }

        public XsltTransformer Load() => new XsltTransformer(transform);
    }

    public class XsltTransformer
    {
        private readonly XslCompiledTransform transform;
        private readonly XsltArgumentList arguments = new XsltArgumentList();

        internal XsltTransformer(XslCompiledTransform transform) { this.transform = transform; }

        public XdmNode InitialContextNode { get; set; }

        /// <summary>A parameter set again replaces the earlier value.</summary>
        public void SetParameter(QName name, XdmAtomicValue value)
        {
            arguments.RemoveParam(name.LocalName, "");
            arguments.AddParam(name.LocalName, "", value.Value ?? "");
        }

        public void Run(Serializer destination)
        {
            transform.Transform(InitialContextNode.Document, arguments, destination.Output);
        }
    }

    public class XdmNode
    {
        internal XdmNode(IXPathNavigable document) { Document = document; }

        internal IXPathNavigable Document { get; }
    }

    /// <summary>An atomic value; numbers and booleans keep their type for the stylesheet.</summary>
    public class XdmAtomicValue
    {
        public XdmAtomicValue(string value) { Value = value; }

        /// <summary>
        /// A long is passed on as a double, since XSLT 1.0 has one number type, whereas Saxon gives
        /// it the type xs:integer.
        /// </summary>
        public XdmAtomicValue(long value) { Value = (double)value; }

        public XdmAtomicValue(double value) { Value = value; }

        public XdmAtomicValue(bool value) { Value = value; }

        internal object Value { get; }
    }

    public class QName
    {
        public QName(string localName) { LocalName = localName; }

        public string LocalName { get; }
    }

    public class Serializer
    {
        internal Stream Output { get; private set; }

        public void SetOutputStream(Stream stream) { Output = stream; }
    }
}
