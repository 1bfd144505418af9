using System;
using System.Collections.Generic;
using System.IO;
using Behaviours;
using SimpleJSON;
using UnityEngine;

/*
 * Les noeuds du flux, lus dans les fichiers que DataDownloader a écrits (StreamingAssets/json-fr/*.json).
 * Chaque fichier est un objet dont les membres sont les noeuds de premier niveau (le nom du membre est leur id) ;
 * les fichiers sont fusionnés dans l'ordre de leurs noms.
 */
public class DataManager
{
    static DataManager mInstance;

    Dictionary<string, DataNode> mNodes = new Dictionary<string, DataNode>();

    public static DataManager GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new DataManager();
        }
        return mInstance;
    }

    /*
     * (Re)lit les fichiers du flux
     */
    public void Load()
    {
        mNodes.Clear();
        string lDirPath = Path.Combine(Application.streamingAssetsPath, "json-fr");
        if (!Directory.Exists(lDirPath))
        {
            Debug.LogWarning("Aucune donnée : " + lDirPath + " n'existe pas");
            return;
        }
        string[] lFiles = Directory.GetFiles(lDirPath, "*.json");
        Array.Sort(lFiles);
        foreach (string lFile in lFiles)
        {
            JSONNode lRoot = JSON.Parse(File.ReadAllText(lFile));
            foreach (string lId in lRoot.Keys)
            {
                ReadNode(lId, lRoot[lId]);
            }
        }
        Debug.Log("Données chargées : " + lFiles.Length + " fichier(s), " + mNodes.Count + " noeuds");
    }

    DataNode ReadNode(string pId, JSONNode pJson)
    {
        DataNode lNode = new DataNode(pId, pJson["name"], new NodeBehaviour(pJson["behaviour"]));
        mNodes[pId] = lNode;
        if (pJson["children"] != null)
        {
            foreach (JSONNode lChild in pJson["children"].AsArray)
            {
                lNode.Children.Add(ReadNode(lChild["id"], lChild));
            }
        }
        return lNode;
    }

    /*
     * Le noeud d'identifiant pId, à n'importe quelle profondeur ; null s'il n'existe pas
     */
    public DataNode GetNode(string pId)
    {
        DataNode lNode;
        mNodes.TryGetValue(pId, out lNode);
        return lNode;
    }
}
