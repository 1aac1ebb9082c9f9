using UnityEngine;

// 简易粒子系统的一个粒子
public struct tk2dPartilePoint
{
    public Vector2 localPos;
    public Vector2 scale;
    public Color color;
}
