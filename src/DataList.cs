/*
 * Holds a group's DataObjects as a set. The set can be saved to and read from a JSON list file
 * under /lists, or built by scanning a data folder, where file names become local ids or server
 * ids.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class DataList
{
    private const int DTLPerFrame = 1000;
    /// <summary>
    /// Static, so one pacing count is shared by every scan. It starts above the limit, so the first
    /// file scanned yields at once; after each yield, 1002 files pass before the next.
    /// </summary>
    private static int DTLCounter = DTLPerFrame + 1;

    public DataGroup owner;
    public string name;
    public HashSet<DataObject> list = new HashSet<DataObject>();

    public string listPath
    {
        get
        {
            return DataManager.GetLocalPath("/lists/" + name + ".list", false);
        }
    }

    public void GetLocal()
    {
        // Entries are added to the current set without clearing it.
        if (DataManager.ReadString(listPath) != DataManager.fileNotFound)
        {
            JSONObject json = JSONObject.Create(DataManager.ReadString(listPath));
            if (json["list"] && json["list"].isContainer)
                foreach (JSONObject o in json["list"].list)
                    list.Add(new DataObject(o, owner));
        }
    }

    public void save()
    {
        string savePath = DataManager.GetLocalPath("/lists/" + name + ".list", false);
        File.WriteAllText(savePath, JSON().ToString());
    }

    public JSONObject JSON()
    {
        return JSONObject.Create(delegate(JSONObject dataList)
        {
            dataList.AddField("name", name);
            dataList.AddField("list", delegate(JSONObject list)
            {
                foreach (DataObject d in this.list)
                    list.Add(d.JSON());
            });
        });
    }

    public static IEnumerable<DataList> DirectoryToList(string pathSufix, bool local = false, string name = null, DataGroup owner = null)
    {
        string path = DataManager.GetLocalPath(pathSufix, local);
        if (name == null)
        {
            string[] split = path.Split(new char[] { '/' });
            if (split.Length > 0)
                name = split[split.Length - 1];
        }
        DataList result = new DataList { name = name, owner = owner };
        foreach (string file in Directory.GetFiles(path))
        {
            if (DTLCounter++ > DTLPerFrame)
            {
                DTLCounter = 0;
                yield return null;
            }
            string[] unixSplit = file.Split(new char[] { '/' });
            string[] split = unixSplit[unixSplit.Length - 1].Split(new char[] { '\\' });
            // Takes the last path segment under either separator and keeps the text before its
            // first dot, so 42.json gives 42.
            string fName = split[split.Length - 1].Split(new char[] { '.' })[0];
            DataObject dataObject = new DataObject(owner);

            // Local names are parsed into localID, which TryParse sets to 0 for a non-numeric
            // name. Other names become the string id.
            if (local)
                int.TryParse(fName, out dataObject.localID);
            else
                dataObject.id = fName;
            result.list.Add(dataObject);
        }
        // The list comes as the final value, after any null pacing yields.
        yield return result;
    }

}
