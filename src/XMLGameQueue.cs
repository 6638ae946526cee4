/*
 * Writes a queued game to an XML file and reads its port, map and players back. The path is
 * filePath + xmlName + ".xml" with no separator added, so filePath must end with one. The GameData
 * root holds one Game element, then one Player element per player. Every reader loads the file
 * anew and scans only the children of the root's children. One instance persists across scenes and
 * is published through the static instance field once Start runs.
 */
using System.Xml;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections.Generic;


public class XMLGameQueue : MonoBehaviour
{
    public static XMLGameQueue instance;

    private void Start()
    {
        DontDestroyOnLoad(this);
        // instance stays null until Start, so callers in an earlier Awake find nothing.
        instance = this;
    }

    public bool QueueGame(string xmlName, string filePath, int gameGuid, string mapName, ushort port, List<PlayerStartData> playerData)
    {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using XmlWriter writer = XmlWriter.Create(filePath + xmlName + ".xml", settings);
        writer.WriteStartDocument();

        writer.WriteStartElement("GameData");

        writer.WriteStartElement("Game");

        writer.WriteElementString("guid", gameGuid.ToString());
        writer.WriteElementString("map", mapName);
        writer.WriteElementString("port", port.ToString());


        // Game is closed before any players are written, so Player elements are siblings of Game,
        // not its children.
        writer.WriteEndElement();

        foreach (PlayerStartData data in playerData)
        {
            writer.WriteStartElement("Player");
            writer.WriteElementString("playerName", data.playerName);
            writer.WriteElementString("playerHwid", data.playerHwid);
            writer.WriteElementString("playerFaction", data.playerFaction.ToString());
            writer.WriteElementString("playerColor", data.playerColor.ToString());
            writer.WriteElementString("playerTeam", data.playerTeam.ToString());
            writer.WriteEndElement();

        }

        writer.WriteEndElement();
        writer.WriteEndDocument();

        writer.Close();

        return true;
    }

    public ushort GetPort(string xmlName, string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, loading fetches no external DTDs or entities.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + xmlName + ".xml");
        var root = xmlDoc.DocumentElement;

        for (int i = 0; i < root.ChildNodes.Count; i++)
        {
            foreach (XmlNode item in root.ChildNodes[i].ChildNodes)
            {
                if (item.Name == "port")
                {
                    
                   // ushort.Parse throws on text outside 0–65535. With no port element the method
                   // returns 0.
                   return ushort.Parse(item.InnerText);
                }
            }
        }
        return 0;
    }

    public string GetMap(string xmlName, string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + xmlName + ".xml");
        var root = xmlDoc.DocumentElement;

        for (int i = 0; i < root.ChildNodes.Count; i++)
        {
            foreach (XmlNode item in root.ChildNodes[i].ChildNodes)
            {
                if (item.Name == "map")
                {
                   return item.InnerText;
                }
            }
        }
        // A file with no map element yields an empty string.
        return "";
    }

    public List<PlayerStartData> GetPlayerData(string xmlName, string filePath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(filePath + xmlName + ".xml");

        List<PlayerStartData> data = new List<PlayerStartData>();
        // One variable is filled across all Player elements, so a field missing from a later
        // Player keeps the earlier player's value.
        PlayerStartData player = new PlayerStartData();

        var root = xmlDoc.DocumentElement;

        for (int i = 0; i < root.ChildNodes.Count; i++)
        {
            foreach (XmlNode item in root.ChildNodes[i].ChildNodes)
            {
                if (item.Name == "playerName")
                {
                    player.playerName = item.InnerText;
                }

                if (item.Name == "playerHwid")
                {
                    player.playerHwid = item.InnerText;
                }

                if (item.Name == "playerFaction")
                {
                    player.playerFaction = int.Parse(item.InnerText);
                }

                if (item.Name == "playerColor")
                {
                    player.playerColor = int.Parse(item.InnerText);
                }

                if (item.Name == "playerTeam")
                {
                    player.playerTeam = int.Parse(item.InnerText);
                }

            }
            // Only Player elements are added. The Game element's children match no player field
            // and are skipped.
            if (root.ChildNodes[i].Name == "Player") data.Add(player);
        }

        return data;
    }

}
