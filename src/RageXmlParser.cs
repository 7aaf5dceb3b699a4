using System.Xml;
using System.IO;

public abstract class RageXmlParser
{
	/// <summary>
	/// Disallow creation of instances of this class.
	/// </summary>
	protected RageXmlParser()
	{
	}
	
	//
	// Private Static Members
	//
	private static readonly XmlReaderSettings xrSettings = new XmlReaderSettings()
	{
		ProhibitDtd = false,
		XmlResolver = null,
		IgnoreComments = true,
		IgnoreProcessingInstructions = true
	};
	
	//
	// Public Static Methods
	//
	public static XmlNode XmlToDOM(string xmlContents)
	{
		MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.Default.GetBytes(xmlContents));	
		
		return StreamToDOM( memoryStream );
	}

	public static XmlNode StreamToDOM( Stream inputStream )
	{
		// The shared settings allow a DOCTYPE, but with no resolver no outside DTD or entity is
		// fetched.
		XmlReader xmlReader = XmlReader.Create(inputStream, xrSettings);	// Create an XmlReader
		
		XmlDocument xmlDoc = new XmlDocument();		// Create an XmlNode Document
		
		// Skips the declaration and doctype so loading starts at the root element.
		xmlReader.MoveToContent();
		
		xmlDoc.Load( xmlReader );
		
		return xmlDoc;
	}
}
