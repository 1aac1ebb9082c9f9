/*
 * Builds a numbered terrain from up to eight mesh tiles under this object and removes it again, in
 * response to notifications. Awake registers the load, unload and visibility handlers, and
 * OnDestroy removes them. The tile template is fetched in Start and cloned by each load. Loading
 * first clears any current terrain, then pulls one material and the submeshes from Resources;
 * unloading destroys the clones and releases those assets.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainMgr : MonoBehaviour
{

    GameObject terrainRoot;
    /// <summary>
    /// Holds the loaded terrain ID, or -1 when none is loaded.
    /// </summary>
    int curID;

    Material _material = null;

    GameObject _tileObj;

    private List<Mesh> _meshList = new List<Mesh>();
    private const int SUBMESH_COUNT = 8;

    void Awake()
    {
        //将terrainRoot放在Tile之前绘制
        Vector3 pos = transform.position;
        pos.z = 49;
        transform.position = pos;

        terrainRoot = gameObject;
        curID = -1;

        // The same method delegates are removed in OnDestroy, so the handlers stop with this
        // object.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_LOAD, OnNotifyLoadTerrain);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_UNLOAD, OnNotifyUnloadTerrain);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TERRAIN_CHANGE_VISIBLE, OnNotifyChangeVisible);
    }

    void OnDestroy()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_LOAD, OnNotifyLoadTerrain);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_UNLOAD, OnNotifyUnloadTerrain);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TERRAIN_CHANGE_VISIBLE, OnNotifyChangeVisible);
    }

    void Start()
    {
        //初始化模板物体  
        _tileObj = Resources.Load<GameObject>("NewTerrain/Prefab/TileObj");   
    }

    /// ---------------消息回调-------------------
    void OnNotifyLoadTerrain(Notification no)
    {
        // The first info item must be a boxed int, or the cast throws.
        int id = (int)no.GetInfo(0);
        _loadTerrain(id);
    }

    void OnNotifyUnloadTerrain(Notification no)
    {
        _unloadTerrain();
    }

    void OnNotifyChangeVisible(Notification no)
    {
        bool visible = (bool) no.GetInfo(0);

        // Passing true includes inactive children, so hidden tiles can be shown again. The result
        // also contains the root itself, which is skipped below.
        Transform[] transArray = terrainRoot.GetComponentsInChildren<Transform>(true);
        foreach (var childTrans in transArray)
        {
            if (childTrans == terrainRoot.transform)
            {
                continue;
            }
            childTrans.gameObject.SetActive(visible);
        }
    }

    void _loadTerrain(int terrainID)
    {
        // Asking twice for the same ID, for example 3, keeps the existing tiles.
        if (terrainID == curID)
        {
            return;
        }

        if (curID >= 0)
        {
            _unloadTerrain();
        }

        //加载Material
        string materialResPath = string.Format("NewTerrain/Material/TerrainMaterial{0}", terrainID);
        string meshPath = string.Format("NewTerrain/Mesh/MeshGroup{0}/Submesh", terrainID);
        _material = Resources.Load<Material>(materialResPath);

        // For ID 3 and index 5 the path is NewTerrain/Mesh/MeshGroup3/Submesh5. A tile is created
        // for every index, but a mesh that fails to load is not added to the list.
        for (int i = 0; i < SUBMESH_COUNT; i++)
        {
            string meshResPath = meshPath + i;
            Mesh tempMesh = Resources.Load<Mesh>(meshResPath);
            if (null != tempMesh)
            {
                _meshList.Add(tempMesh);
            }

            GameObject obj = (GameObject)Instantiate(_tileObj, terrainRoot.transform);
            var filter = obj.GetComponent<MeshFilter>();
            var renderer = obj.GetComponent<MeshRenderer>();
            filter.sharedMesh = tempMesh;
            renderer.sharedMaterial = _material;
            renderer.sortingLayerName = "Terrain";
            renderer.sortingOrder = 0;
        }

        //记录当前ID
        curID = terrainID;
    }

    void _unloadTerrain()
    {
        // Destroy takes effect at the end of the frame, so the children are still present until
        // then.
        Transform[] transArray = terrainRoot.GetComponentsInChildren<Transform>(true);
        foreach (var childTrans in transArray)
        {
            if (childTrans == terrainRoot.transform)
            {
                continue;
            }
            Destroy(childTrans.gameObject);
        }
        
        if (null != _material)
        {
            Resources.UnloadAsset(_material);
            _material = null;
        }

        // Only meshes recorded during loading are released here.
        foreach (Mesh tempMesh in _meshList)
        {
            Resources.UnloadAsset(tempMesh);
        }
        _meshList.Clear();

        //记录当前ID
        curID = -1;
    }

}
