using UnityEngine;
using System.Collections.Generic;

public abstract class TabGroup:MonoBehaviour
{
    /// <summary>
    /// 事件触发时亮图标
    /// </summary>
    public UISprite[] spr_tab_array;
    /// <summary>
    /// 事件触发时按钮闪动
    /// </summary>
    public UIButton[] btn_tab_array;
    /// <summary>
    /// 事件触发时粒子
    /// </summary>
    public ParticleVector[] particle_tab_array;

    /// <summary>
    /// 将预设图片(控件)与索引绑定
    /// </summary>
    private Dictionary<GameObject, int> dic_id;

    /// <summary>
    /// 回调函数
    /// </summary>
    private System.Action<int> callback;
    /// <summary>
    /// 被禁的tab的回调函数(不能直接设成public,private modifier会覆盖public)
    /// </summary>
    private System.Action<int> ban_callback; 
    /// <summary>
    /// 当前激活的DI
    /// </summary>
    public int CrtID
    {
        get { return crtID; }
        protected set 
        {
            if(crtID != value)
            {
                crtID = value; 
                if(callback != null)
                {
                    callback(crtID); 
                }           
            }
        }
    }

    private List<int> ban_tab = new List<int>();
    /// <summary>
    /// ban掉某个tab元素的点击事件
    /// </summary>
    /// <param name="tabID"></param>
    public void BanTab(int tabID)
    {
        if (!ban_tab.Contains(tabID))
        {
            ban_tab.Add(tabID);
        }
    }
    public void UnbanTab(int tabID)
    {
        if (ban_tab.Contains(tabID))
        {
            ban_tab.Remove(tabID);
        }
    }

    /// <summary>
    /// 当前激活的ID值
    /// </summary>
    private int crtID;

    /*
     * 设此开关，来只在subview内部关闭粒子效果
     * 由于subview不用destroy掉，所以不会自动如itembaseview的dispose方法去处理粒子。
     * 该开关通过第二个参数实现。
     */
    private List<string> ban_particle_in_subview = new List<string>();
    public void BanParticleInSubview(string subview)
    {
        if (!ban_particle_in_subview.Contains(subview))
        {
            ban_particle_in_subview.Add(subview);
        }
    }
    public void UnbanParticleInSubview(string subview)
    {
        if (ban_particle_in_subview.Contains(subview))
        {
            ban_particle_in_subview.Remove(subview);
        }
    }

    protected virtual void Awake()
    {
        if (dic_id == null)
        {
            dic_id = new Dictionary<GameObject, int>();
        }
        for (int i = 0; i < spr_tab_array.Length; i++)
        {           
            dic_id[spr_tab_array[i].gameObject] = i;
            UIEventListener.Get(spr_tab_array[i].gameObject).onClick += OnClickTab;
        }
        for (int i = 0; i < btn_tab_array.Length; i++)
        {
            dic_id[btn_tab_array[i].gameObject] = i;
            UIEventListener.Get(btn_tab_array[i].gameObject).onClick += OnClickTab;
        }
    }


    protected virtual void OnEnable()
    {
        // The same length check guards both adding and removing, so the listener is registered and
        // removed in pairs.
        if (particle_tab_array.Length > 0)
        {
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
        }
    }
    protected virtual void OnDisable()
    {
        if (particle_tab_array.Length > 0)
        {
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
        }
    }

    public void ClearBanFlag()
    {
        ban_tab.Clear();
    }

    private void OnClickTab(GameObject go)
    {
        // Sprites and buttons share one index space: element i of either array selects tab i, and
        // if one object sits in both arrays the button index wins.
        int id = dic_id[go];
        if (id != CrtID)
        {
            // The switch sound plays for banned tabs too, since it comes before the ban check;
            // clicking the current tab is silent.
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            if (ban_tab.Contains(id))
            {
                if (ban_callback != null)
                {
                    ban_callback(id);
                }
                return;
            }
            // The virtual hook runs before CrtID changes, so overrides still see the previous tab;
            // the setter then fires the callback.
            OnClickTab(id);
            CrtID = id;
        }
    }

    protected virtual void OnClickTab(int id)
    {
        triggerParticle(id);
    }


    /// <summary>
    /// 设置回调
    /// </summary>
    /// <param name="cb">成功回调</param>
    /// <param name="bcb">失败回调(被ban掉的)</param>
    public void SetCallback(System.Action<int> cb,System.Action<int> bcb = null)
    {
        callback = cb;
        ban_callback = bcb;
    }

    public void SetDefaultValue(int id)
    {
        OnClickTab(id);

        // Writes the field, not the property, so the selection callback does not fire and bans are
        // not checked.
        crtID = id;
    }
    
    private void triggerParticle(int id)
    {
        for (int i = 0; i < particle_tab_array.Length; i++)
        {
            // Every particle is activated; only the one at id plays and follows clip range
            // updates, and the rest stop.
            particle_tab_array[i].SetParticleActive(true);
            WidgetClipParticle pc = particle_tab_array[i].GetComponent<WidgetClipParticle>();
            if (i == id)
            {
                particle_tab_array[i].Play();
                if (pc != null)
                    pc.isRangeUpdate = true;
            }
            else
            {
                particle_tab_array[i].Stop();
                if (pc != null)
                    pc.isRangeUpdate = false;
            }
        }
    }
    private void stopParticle()
    {
        for (int i = 0; i < particle_tab_array.Length; i++)
        {
            particle_tab_array[i].Stop();           
            particle_tab_array[i].SetParticleActive(false);
        }
    }

    private void onViewBring2Front(Notification no)
    {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
        {
            return;
        }
        string root = no.GetInfo(0) as string;
        // A front notification for ItemInfoWin, the popup IconBase opens on press, leaves the
        // particles as they are.
        if (root.Equals("ItemInfoWin"))
        {
            return;
        }
        string sub = no.GetInfo(1) as string;
        Transform t = MyUtils.FindUIRootNode(HUD.instance.transform, transform);
        // Particles play only when this group's UI root is the view brought to front and the
        // subview is empty or not banned; any other case stops them all.
        if (t.name.Equals(root) && (string.IsNullOrEmpty(sub) || !ban_particle_in_subview.Contains(sub)))
        {
            triggerParticle(CrtID);
        }
        else
        {
            stopParticle();
        }

    }

}
