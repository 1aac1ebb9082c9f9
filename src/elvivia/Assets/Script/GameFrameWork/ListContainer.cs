using System;
using System.Collections.Generic;
using UnityEngine;

// 列表格子的复用容器: 按模板克隆格子(放在模板的父节点下), Reset 后从头复用, 多余的交给 UnifyRest
public class ListContainer<T> where T : MonoBehaviour
{
    public List<T> list = new List<T>();

    private T template;
    private Transform parent;

    public int UsingCount { get; private set; }

    // hideTemplate 为 false 时模板本身作为第一个格子
    public ListContainer(T template, bool hideTemplate = true, Transform parent = null)
    {
        this.template = template;
        this.parent = parent != null ? parent : template.transform.parent;
        if (hideTemplate)
        {
            template.gameObject.SetActive(false);
        }
        else
        {
            list.Add(template);
        }
    }

    // 当前格子(不够时克隆一个), MoveNext 后才算用掉
    public T GetObject()
    {
        if (UsingCount >= list.Count)
        {
            GameObject go = GameObject.Instantiate(template.gameObject);
            go.transform.SetParent(parent, false);
            list.Add(go.GetComponent<T>());
        }
        T cell = list[UsingCount];
        cell.gameObject.SetActive(true);
        return cell;
    }

    public void MoveNext()
    {
        UsingCount++;
    }

    public void Reset()
    {
        UsingCount = 0;
    }

    // 没用到的格子交给 handle, 没有 handle 时隐藏
    public void UnifyRest(Action<MonoBehaviour> handle = null)
    {
        for (int i = UsingCount; i < list.Count; i++)
        {
            if (handle != null)
            {
                handle(list[i]);
            }
            else
            {
                list[i].gameObject.SetActive(false);
            }
        }
    }

    public T Find(Predicate<T> match)
    {
        for (int i = 0; i < UsingCount; i++)
        {
            if (match(list[i]))
            {
                return list[i];
            }
        }
        return null;
    }

    // 归还一个在用的格子: 隐藏并放到未用部分
    public void FreeObject(T cell)
    {
        list.Remove(cell);
        list.Add(cell);
        UsingCount--;
        cell.gameObject.SetActive(false);
    }

    public void Clear()
    {
        foreach (T cell in list)
        {
            GameObject.Destroy(cell.gameObject);
        }
        list.Clear();
        UsingCount = 0;
    }
}
