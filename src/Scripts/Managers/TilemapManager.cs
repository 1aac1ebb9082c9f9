/*
 * Keeps the terrain layers of the current terrain type under a root transform and controls whether
 * they are visible. LoadTerrain records the type and either reuses a cached TerrainGroup or builds
 * one that instantiates two prefab layers from Resources. The finish step shows the current group,
 * releases every other group and unloads unused assets. Show and Hide act on the current group and
 * broadcast the visibility change.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TilemapManager : Singleton<TilemapManager> 
{
    private Dictionary<TerrainType, TerrainGroup> terrainDic = new Dictionary<TerrainType, TerrainGroup>();
    private Transform rootNode;

    private TerrainType crtType;
    public TerrainType TerrainID { get { return crtType; } }

    private bool isPreload;

    public void Hide()
    {
        if (terrainDic.ContainsKey(crtType))
        {
            terrainDic[crtType].Hide();
        }
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_CHANGE_VISIBLE, false);
    }

    public void Show()
    {
        if (terrainDic.ContainsKey(crtType))
        {
            terrainDic[crtType].Show();
        }
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_CHANGE_VISIBLE, true);
    }

    public void Initial()
    {
        rootNode = DFE.instance.transform;
    }

    public void LoadTerrain(TerrainType type)
    {
        // Show runs before crtType changes, so it reactivates the previous group and reports it
        // visible; the finish step then hides every group except the new one.
        Show();

        crtType = type;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TERRAIN_LOAD, (int)type);

        if (terrainDic.ContainsKey(type))
        {
            OnLoadFinish();
        }
        else
        {
            // The constructor calls OnLoadFinish before this dictionary entry is written, so that
            // pass sees only the earlier groups. The new group stays as instantiated, and every
            // previous group is released.
            terrainDic[type] = new TerrainGroup(type, rootNode, OnLoadFinish);
        }
    }

    public void LoadRandomTerrain()
    {
        // Random.Range with int arguments excludes the upper bound, so this picks type 0, 1 or 2.
        int typeId = Random.Range(0, 3);
        LoadTerrain((TerrainType)typeId);
    }

    private void OnLoadFinish()
    {
        foreach (var pair in terrainDic)
        {
            if (pair.Key == crtType)
            {
                pair.Value.Show();
            }
            else
            {
                pair.Value.Hide();
            }
        }

        // Assets are unloaded only when at least one group was destroyed.
        if (ReleaseUnusedTerrain()) Resources.UnloadUnusedAssets();

        if (isPreload)
        {
            Hide();
            isPreload = false;
        }
    }

    /// <summary>
    /// Collects keys first and removes them afterwards, because a Dictionary cannot be modified
    /// while it is being enumerated. Returns true when any group was released.
    /// </summary>
    public bool ReleaseUnusedTerrain()
    {
        List<TerrainType> removeList = null;
        foreach (var pair in terrainDic)
        {
            if (pair.Key != crtType)
            {
                if (removeList == null)
                    removeList = new List<TerrainType>();

                removeList.Add(pair.Key);
            }
        }

        if (removeList != null)
        {
            foreach (var type in removeList)
            {
                var terrain = terrainDic[type];
                terrain.Release();
                terrainDic.Remove(type);
            }
            return true;
        }
        return false;
    }
}

public class TerrainGroup
{
    public readonly TerrainType type;

    tk2dTileMap tileMap;
    Transform obj_layer;
    Transform obj_layer2;

    Transform parent;

    public TerrainGroup(TerrainType type, Transform parent = null, System.Action callback = null)
    {
        this.parent = parent == null ? DFE.instance.transform : parent;
        if (this.parent != null)
        {
            string path1 = Path.Combine("NewTerrain", string.Format("ObjLayer{0}", (int)type));
            string path2 = Path.Combine("NewTerrain", string.Format("MapObjLayer{0}", (int)type));

            obj_layer = GameObject.Instantiate(Resources.Load<GameObject>(path1), this.parent).transform;
            obj_layer.localPosition = 48*Vector3.forward;
            obj_layer2 = GameObject.Instantiate(Resources.Load<GameObject>(path2), this.parent).transform;
            obj_layer2.localPosition = 48 * Vector3.forward;

            // The callback runs only when a parent was found; with no parent, nothing is
            // instantiated and the callback is skipped.
            if (callback != null) callback();
        }
    }

    ~TerrainGroup()
    {
        
    }

    public void Show()
    {
        if (obj_layer != null)
            obj_layer.gameObject.SetActive(true);
        if (obj_layer2 != null)
            obj_layer2.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (obj_layer != null)
            obj_layer.gameObject.SetActive(false);
        if (obj_layer2 != null)
            obj_layer2.gameObject.SetActive(false);
    }

    public void Release()
    {
        // DestroyImmediate removes the layer objects at once rather than at the end of the frame.
        if (obj_layer != null)
            GameObject.DestroyImmediate(obj_layer.gameObject);
        if (obj_layer2 != null)
            GameObject.DestroyImmediate(obj_layer2.gameObject);
    }
}
