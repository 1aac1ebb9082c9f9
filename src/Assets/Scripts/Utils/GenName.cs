using UnityEngine;

// 随机生成中文昵称: 姓 + 一到两个字
public static class GenName
{
    private const string surnames = "赵钱孙李周吴郑王冯陈褚卫蒋沈韩杨朱秦许何吕张孔曹严华金魏陶姜";
    private const string chars = "风云雷电龙虎天星月山海林飞扬光明子轩浩然雨晨志强文武英杰";

    public static string Gen()
    {
        string name = surnames[Random.Range(0, surnames.Length)].ToString();
        int count = Random.Range(1, 3);
        for (int i = 0; i < count; i++)
        {
            name += chars[Random.Range(0, chars.Length)];
        }
        return name;
    }
}
