using System.Collections.Generic;

// 页面里当前打开的子视图名, 栈顶为最前面的 (没有时为空串)
public class MySubview
{
    private Stack<string> names = new Stack<string>();

    public void Push(string name)
    {
        names.Push(name);
    }

    public string Pop()
    {
        return names.Count > 0 ? names.Pop() : null;
    }

    public string Peek()
    {
        return names.Count > 0 ? names.Peek() : string.Empty;
    }

    public void Clear()
    {
        names.Clear();
    }
}
