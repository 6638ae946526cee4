/*
 * Stores two players' names and guids in settings.xml under filePath and returns one pair, chosen
 * by usePlayer2: the first pair when it is false, the second when it is true. Save writes both
 * pairs at once, and each getter reloads the file. The component persists across scenes and
 * exposes itself through the static instance field from Start on.
 */
using System.Xml;
using UnityEngine;

public class XMLPlayerData : MonoBehaviour
{
    public static readonly string xmlName = "settings";

    public static XMLPlayerData instance;
    public bool usePlayer2;

    private void Start()
    {
        DontDestroyOnLoad(this);
        instance = this;

        if (!usePlayer2 && Application.isEditor)
        {
            // Logged only in the editor, in red through Unity's rich-text colour tag.
            Debug.Log("<color=#ff0000>usePlayer2 is not checked, make sure it needs to be checked.</color>");
        }
    }

    public void Save(string filePath, string playerName1, string playerName2, ulong guid1, ulong guid2)
    {

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using XmlWriter writer = XmlWriter.Create(filePath + "/" + xmlName + ".xml", settings);
        writer.WriteStartDocument();

        writer.WriteStartElement(xmlName);

        writer.WriteElementString("name1", playerName1);
        writer.WriteElementString("name2", playerName2);
        writer.WriteElementString("guid1", guid1.ToString());
        writer.WriteElementString("guid2", guid2.ToString());

        writer.WriteEndElement();
        writer.WriteEndDocument();

        writer.Close();
    }

    public string GetName(string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + "/" + xmlName + ".xml");

        if (!usePlayer2)
        {
            // The absolute path matches only because Save names the root element with xmlName,
            // "settings".
            XmlNode playerName = xmlDoc.DocumentElement.SelectSingleNode("/settings/name1");
            return playerName.InnerText;
        }
        else
        {
            XmlNode playerName = xmlDoc.DocumentElement.SelectSingleNode("/settings/name2");
            return playerName.InnerText;
        }
    }

    public ulong GetGuid(string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + "/" + xmlName + ".xml");


        if (!usePlayer2)
        {
            XmlNode guid = xmlDoc.DocumentElement.SelectSingleNode("/settings/guid1");
            // ulong.Parse reads back the decimal text that Save wrote with ToString.
            return ulong.Parse(guid.InnerText);
        }
        else
        {
            XmlNode guid = xmlDoc.DocumentElement.SelectSingleNode("/settings/guid2");
            return ulong.Parse(guid.InnerText);
        }
    }
}
