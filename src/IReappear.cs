using System.Collections.Generic;

// 可记录并重现的界面: HUD 记下参数, 回来时用它重现
public interface IReappear
{
    List<object> GetParameters();
    void Reappear(List<object> parameters);
}
