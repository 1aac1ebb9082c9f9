using System.Collections.Generic;

//可复用的浮点数容器, 作为 ref object 传给技能效果累加
public class FloatVector
{
    private static Stack<FloatVector> pool = new Stack<FloatVector>();

    public float value;

    public static FloatVector Obtain()
    {
        return pool.Count > 0 ? pool.Pop() : new FloatVector();
    }

    public void Release()
    {
        value = 0;
        pool.Push(this);
    }
}
