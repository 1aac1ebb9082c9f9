using UnityEngine;

// 用 tk2d 精灵绘制的简易粒子系统: 子类每帧更新前 curNum 个粒子, 基类把它们画到子精灵上
public abstract class tk2dParticleBase : MonoBehaviour
{
    public tk2dSprite template;

    protected tk2dPartilePoint[] points;
    private tk2dSprite[] sprites;

    public abstract int maxNum { get; }
    public abstract int curNum { get; }

    protected virtual void Awake()
    {
        points = new tk2dPartilePoint[maxNum];
        sprites = new tk2dSprite[maxNum];
        for (int i = 0; i < maxNum; i++)
        {
            points[i].scale = Vector2.one;
            points[i].color = Color.white;
            sprites[i] = Instantiate(template.gameObject, transform).GetComponent<tk2dSprite>();
        }
        template.gameObject.SetActive(false);
    }

    protected virtual void Update()
    {
    }

    void LateUpdate()
    {
        for (int i = 0; i < maxNum; i++)
        {
            bool active = i < curNum;
            sprites[i].gameObject.SetActive(active);
            if (active)
            {
                sprites[i].transform.localPosition = points[i].localPos;
                sprites[i].scale = new Vector3(points[i].scale.x, points[i].scale.y, 1);
                sprites[i].color = points[i].color;
            }
        }
    }
}
