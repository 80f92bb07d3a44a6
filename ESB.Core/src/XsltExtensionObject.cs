/*
 * Supplies a plain object whose public methods an XSLT stylesheet can call once the object is
 * registered on an XsltArgumentList under a namespace URI.
 */
namespace ESB
{
	/// <summary>
	/// This object can be used in XSLT scripts like below.
	/// 
	/// XSLT script
	/// ==============
	///  <esb:XsltExtension objectRef="ExtObj0"/>
	///		<xsl:attribute name="name">
	///			 <xsl:value-of select="msxsl:node-set($doc)/esb:XsltExtension[@objectRef='ExtObj0']/text()"/>
	///			<xsl:value-of select="*[local-name()='"><xsl:value-of select="$nameElement"/><xsl:text>']/*[local-name()='FirstName']/text()"/>
	///			<xsl:value-of select="*[local-name()='"><xsl:value-of select="$nameElement"/><xsl:text>']/*[local-name()='LastName']/text()"/>
	///		</xsl:attribute>
	///		
	/// XSLT calling
	/// ==============
	///	XsltArgumentList argList = new XsltArgumentList();
	///	XsltExtensionObject extObj;
	///	extObj = new XsltExtensionObject();
	///	argList.AddExtensionObject("urn:extension-temp:common:namespaces:XsltExtensions:1.0", extObj);
	///	output = new XmlTextWriter(Console.Out);
	///	xsltDocument.Transform(documentMessages, argList, output);
	/// </summary>
	public class XsltExtensionObject
	{
		/// <summary>
		/// Concatenates with no trimming or checks: first "John" and last "Smith" give
		/// "function=John_Smith", and a null argument adds nothing to the result.
		/// </summary>
		public string Name(string first, string last)
		{
			return "function=" + first + "_" + last;
		}
	}
}
