using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

// 配置表(一行一个对象的 JSON 表)转成行类的数组: 按字段名填值
public static class CSV
{
    public static T[] ToClassArray<T>(this object table) where T : new()
    {
        JArray rows = table as JArray ?? (table is string ? JArray.Parse((string)table) : JArray.FromObject(table));
        FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
        List<T> result = new List<T>(rows.Count);
        for (int i = 0; i < rows.Count; i++)
        {
            T item = new T();
            try
            {
                foreach (FieldInfo field in fields)
                {
                    JToken cell = rows[i][field.Name];
                    if (cell == null || cell.Type == JTokenType.Null || (cell.Type == JTokenType.String && (string)cell == string.Empty && field.FieldType != typeof(string)))
                    {
                        continue;
                    }
                    field.SetValue(item, ToValue(cell, field.FieldType));
                }
            }
            catch (Exception e)
            {
                // 读不出的行不用, 其余照常
                Debug.LogError(string.Format("{0} row {1}: {2}", typeof(T).Name, i, e.Message));
                continue;
            }
            result.Add(item);
        }
        return result.ToArray();
    }

    // 加密类型(ObscuredInt 等)经它们的隐式转换赋值
    private static object ToValue(JToken cell, Type type)
    {
        foreach (MethodInfo op in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            if (op.Name == "op_Implicit" && op.ReturnType == type)
            {
                return op.Invoke(null, new object[] { ToValue(cell, op.GetParameters()[0].ParameterType) });
            }
        }
        return cell.ToObject(type);
    }
}
