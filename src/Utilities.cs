/*
 * Static helpers used across the game. They cover random strings and numeric ids from Unity's
 * random generator, file and directory checks, and paths that differ between the editor and a
 * built player. They also search for a free UDP port from 7777 and find GameObjects under the
 * mouse or inside a sphere. The methods do not call one another, and the only shared value is the
 * GameQueuePath constant.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System;
using System.IO;

public static class Utilities
{
    /// <summary>
    /// Its leading slash suits GetDataDirectory, which appends extraPath straight after "/Data"
    /// with no separator of its own.
    /// </summary>
    public static string GameQueuePath = "/Game Queue/";
    
    public static string GenerateRandomString(int length)
    {
        string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        string result = "";
        // Range with int bounds excludes the max, so each index falls in 0..61; a length of zero
        // or less gives an empty string.
        for (int i = 0; i < length; i++)
        {
            int rand = UnityEngine.Random.Range(0, chars.Length);
            result += chars[rand];
        }
        return result;
    }

    public static int CreateGuid(int amountOfNumbers = 9)
    {
        List<int> digits = new List<int>();
        string value = "";

        for (int i = 0; i < amountOfNumbers; i++)
        {
            int digit = UnityEngine.Random.Range(0, 10);
            digits.Add(digit);
        }

        foreach (var digit in digits)
        {
            value += digit;
        }

        // Leading zeros vanish when parsed, so "012345678" becomes 12345678. Nine digits always
        // fit an int; ten or more can exceed 2,147,483,647 and make int.Parse throw, and zero
        // digits leave an empty string that also throws.
        return int.Parse(value);
    }

    public static bool CheckIfFileExists(string filePath, string fileName, bool deleteFile = false)
    {

        string path = string.Format("{0}/{1}", filePath, fileName);

        if (File.Exists(path))
        {
            if (deleteFile)
            {
                File.Delete(path);
            }

            // Returns true whenever the file existed, including when it was just deleted.
            return true;
        }

        return false;
    }

    public static bool DeleteDirectory(string directory)
    {
        if (Directory.Exists(directory))
        {
            // The delete is recursive, so all files and subfolders go with the directory.
            Directory.Delete(directory, true);
            return true;
        }
        else
        {
            return false;
        }
        
    }

    public static string GetMainDirectory()
    {
        string path = Application.dataPath;

        if (!Application.isEditor)
        {
            // In a built player the result is the current working directory, not the data folder.
            path = Path.GetFullPath(".");
        }

            return path;
    }

    public static string GetDataDirectory(string extraPath)
    {
        string path = Application.dataPath + "/Data" + extraPath;

        if (!Application.isEditor)
        {
            // Example: with extraPath "/Game Queue/" the result is the working directory followed
            // by "/Data/Game Queue/", and the folder is created on the first request.
            path = Path.GetFullPath(".") + "/Data" + extraPath;
        }

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    public static int NextAvaliablePort()
    {
        int port = 7777;
        IPEndPoint[] udpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
        // Sorting matters because one ascending pass can then step past a run of used ports.
        // Listeners on 7777 and 7778 yield 7779, while a lone listener on 7780 leaves 7777. Only
        // UDP listeners are checked.
        Array.Sort(udpConnInfoArray, (a, b) => a.Port.CompareTo(b.Port));
        foreach (IPEndPoint endPoint in udpConnInfoArray)
        {
            if (port == endPoint.Port)
            {
                port++;
            }
        }
        return port;
    }

    /// <summary>
    /// Raycasts from the mouse and returns a list of all gameobjects that were detected by the cast. 
    /// </summary>
    public static List<GameObject> RaycastMouse()
    {

        PointerEventData m_PointerEventData = new PointerEventData(EventSystem.current);

        //Set the Pointer Event Position to that of the game object
        m_PointerEventData.position = Input.mousePosition;
        m_PointerEventData.pointerId = -1;
        List<RaycastResult> results = new List<RaycastResult>();

        if (EventSystem.current != null)
        {
            // Without an EventSystem the results stay empty, and so does the returned list.
            EventSystem.current.RaycastAll(m_PointerEventData, results);
        }


        List<GameObject> gameObjects = new List<GameObject>();

        foreach (var item in results)
        {
            gameObjects.Add(item.gameObject);
        }

        return gameObjects;
    }

    /// <summary>
    /// Sets the color overide for transform, but does not sync this over the network. 
    /// Use for UI and other GameObjects in iframes, NOT to be used for anything in the main scene.
    /// </summary>
    /// <param name="thisObject">Reference transform of current object.</param>
    /// <param name="color">The value that the overide value will be set to.</param>
    public static void SetColorLocal(this GameObject thisObject, Color32 color)
    {
        SkinnedMeshRenderer[] renderers = thisObject.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (var item in renderers)
        {
            // Accessing material gives each renderer its own instance, so other objects that share
            // the material keep their colour.
            item.material.SetColor("_Color", color);
        }
    }

    public static List<GameObject> GetGameObjectsInRadius(Vector3 center, float radius, LayerMask layerMask)
    {
        Collider[] hitColliders = Physics.OverlapSphere(center, radius, layerMask);
        List<GameObject> gameObjects = new List<GameObject>();

        for (int i = 0; i < hitColliders.Length; i++)
        {
            // One entry per collider, so an object with several colliders in range appears more
            // than once.
            gameObjects.Add(hitColliders[i].gameObject); 
        }
        
       return gameObjects;
    }
}
