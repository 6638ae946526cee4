/*
 * Saves a master server address and port to server.xml under filePath, and reads each value back
 * with a separate file load.
 */
using System.Xml;
using UnityEngine;

public static class XMLMasterServer
{
    public static readonly string xmlName = "server";

    public static void Save(string filePath, string ipAddress, ushort port)
    {

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        XmlWriter writer = XmlWriter.Create(filePath + "/" + xmlName + ".xml", settings);
        writer.WriteStartDocument();

        writer.WriteStartElement(xmlName);

        writer.WriteElementString("address", ipAddress);
        writer.WriteElementString("port", port.ToString());

        writer.WriteEndElement();
        writer.WriteEndDocument();

        writer.Close();
    }

    public static string LoadAddress(string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + "/" + xmlName + ".xml");
        // The path is relative to the server root element. If no address element exists, reading
        // InnerText throws a NullReferenceException.
        XmlNode ipAddress = xmlDoc.DocumentElement.SelectSingleNode("address");

        return ipAddress.InnerText;
    }

    public static ushort LoadPort(string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + "/" + xmlName + ".xml");
        XmlNode port = xmlDoc.DocumentElement.SelectSingleNode("port");

        // Throws on text outside 0–65535, the ushort range.
        return ushort.Parse(port.InnerText);
    }
}
