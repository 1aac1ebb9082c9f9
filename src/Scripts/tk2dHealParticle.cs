/*
 * Drives a small upward heal effect. Each frame it ages and moves a list of particle records,
 * spawns new ones on a random timer, then copies them into the inherited points list. Record i is
 * written to point i. Start seeds the spawn timer before the first Update.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class tk2dHealParticle : tk2dParticleBase
{
    private float createTimer ;
    private const float CREATE_INTERVAL_MIN = 0.05f;
    private const float CREATE_INTERVAL_MAX = 0.15f;
    private const int CREATE_NUM_MIN = 1;
    private const int CREATE_NUM_MAX = 3;

    private const float LIFE_TIME_MIN = 0.30f;
    private const float LIFE_TIME_MAX = 0.6f;

    public override int maxNum
    {
        // Cap checked in CreateOne, so at most 10 records ever exist at once.
        get { return 10; }
    }

    public override int curNum
    {
        get
        {
            return dataList.Count;
        }
    }

    public struct HealPointData
    {
        public Vector2 localPos;
        public Vector2 speed;
        public float lifeTime;
        public float totalLifeTime;
        public Vector2 startScale;
        public Vector2 endScale;
    }
    private List<HealPointData> dataList = new List<HealPointData>();

    void Start()
    {
        createTimer = Random.Range(CREATE_INTERVAL_MIN, CREATE_INTERVAL_MAX);
    }

    protected override void Update()
    {
        ////更新数据
        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            HealPointData data = dataList[i];
            data.lifeTime -= Time.deltaTime;
            if (data.lifeTime <= 0)
            {
                dataList.RemoveAt(i);
                continue;
            }

            data.localPos += data.speed * Time.deltaTime;

            // The record is a struct copy, so changes only persist once written back here.
            dataList[i] = data;
        }

        //创建
        createTimer -= Time.deltaTime;
        if (createTimer <= 0)
        {
            CreateParticle();
        }

        //更新显示
        for (int i = 0; i < dataList.Count; i++)
        {
            tk2dPartilePoint point = points[i];
            // Alpha fades with remaining life, e.g. 0.25 of 0.5 seconds left gives 0.5.
            point.color.a = dataList[i].lifeTime / dataList[i].totalLifeTime;
            point.localPos = dataList[i].localPos;
            // Scale runs from startScale at full life toward endScale at death; at half life it
            // sits midway.
            point.scale = Vector2.Lerp(dataList[i].endScale, dataList[i].startScale , dataList[i].lifeTime / dataList[i].totalLifeTime);

            points[i] = point;
        }
    }

    private void CreateParticle()
    {
        // Unity's integer Range excludes its upper bound, so this yields 1 or 2.
        int num = UnityEngine.Random.Range(CREATE_NUM_MIN, CREATE_NUM_MAX);
        for (int i = 0; i < num ; i++)
        {
            CreateOne();
        }

        createTimer = Random.Range(CREATE_INTERVAL_MIN, CREATE_INTERVAL_MAX);
    }

    private void CreateOne()
    {
        if (dataList.Count >= maxNum)
        {
            return;
        }

        HealPointData data = new HealPointData();
        data.localPos = new Vector2(Random.Range(-0.05f, 0.05f), Random.Range(-0.01f, 0.02f));
        //向上运动
        data.speed = new Vector2(0, 0.3f);
        //生存时间
        data.totalLifeTime = data.lifeTime = Random.Range(LIFE_TIME_MIN, LIFE_TIME_MAX);

        ////大小随机
        data.startScale = Vector2.one * Random.Range(0.9f, 1f);
        // Upper bound above 1 lets a particle either shrink or grow as it fades.
        data.endScale = Vector2.one * Random.Range(0.3f, 5f);

        dataList.Add(data);
    }
}
