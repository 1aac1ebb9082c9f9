/*
 * A pop-up panel that lists one FormationCell per saved formation and offers a button to unlock
 * the next slot. Show and Hide toggle the object, broadcast FORMATION_CHANGE_VISIBLE, and register
 * or unregister the "Formation" subview under the UI root's name. RefreshPanel lays out the cells,
 * sizes the background and decides whether the unlock row appears; it runs on every Show, on
 * localization and after an unlock purchase completes. While enabled, the panel listens for
 * FORMATION_EXPORT and closes itself after an export.
 */
using UnityEngine;

public class FormationPan : MonoBehaviour
{
    public bool isShown { get { return gameObject.activeInHierarchy; } } 
    public UIButton btnUnlockFormation;
    public UIWidget bg;
    public UIGrid grid;

    public FormationCell tempCell;

    ListContainer<FormationCell> container;
    UIWidget gridBG;

    void Awake()
    {
        // tempCell is the template the container uses for each row.
        container = new ListContainer<FormationCell>(tempCell);

        btnUnlockFormation.onClick.Clear();
        btnUnlockFormation.onClick.Add(new EventDelegate(OnClickUnlockFormation));

        // The background widget is the grid's parent and is resized in RefreshPanel.
        gridBG = grid.transform.parent.GetComponent<UIWidget>();
        // Clicking the backdrop closes the panel.
        UIEventListener.Get(bg.gameObject).onClick = OnClickClose;
    }

    public void Show()
    {
        NotificationCenter.Instance.Notify(NotificationID.FORMATION_CHANGE_VISIBLE, true);
        gameObject.SetActive(true);

        RefreshPanel();
        MyPage.RegisterSubview(MyUtils.FindUIRootNode(HUD.instance.transform, transform).name, "Formation");
    }

    public void Hide()
    {
        NotificationCenter.Instance.Notify(NotificationID.FORMATION_CHANGE_VISIBLE, false);
        gameObject.SetActive(false);

        MyPage.UnregisterSubview(MyUtils.FindUIRootNode(HUD.instance.transform, transform).name);
    }

    void OnEnable()
    {
        NotificationCenter.Instance.AddListener(NotificationID.FORMATION_EXPORT, OnFormationExported);
    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.FORMATION_EXPORT, OnFormationExported);
    }

    public void OnLocalize()
    {
        RefreshPanel();
    }

    void RefreshPanel()
    {
        // Reset is followed by GetObject and MoveNext for each row, then UnifyRest with MoveAway
        // for cells left over from a longer list.
        container.Reset();

        int n = PlayerData.Instance.formation.Count;
        Vector3 localPos = Vector3.zero;
        for (int i = 0; i < n; i++)
        {
            FormationCell cell = container.GetObject();
            container.MoveNext();
            cell.Initial(i, PlayerData.Instance.formation[i]);
            cell.transform.localPosition = localPos;
            localPos.y -= 10f;
        }
        container.UnifyRest(MyUtils.MoveAway);

        // The height is 80 units per row plus 40: three formations give 280, and showing the
        // unlock row adds 80 for 360.
        int height = 80 * n + 40;
        GlyphsPageConfig[] conf = Grid.GetGlyphsPage();
        int allCount = conf.Length;
        // The unlock row is hidden once the number of formations reaches the number of glyph page
        // configs; otherwise it is placed at the next row position.
        if (allCount <= n)
        {
            btnUnlockFormation.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            btnUnlockFormation.transform.parent.gameObject.SetActive(true);
            btnUnlockFormation.transform.parent.localPosition = localPos;
            height += 80;
        }

        gridBG.height = height;
        UIPanel panel = GetComponent<UIPanel>();
        Vector2 size = panel.GetWindowSize();
        // Pins the background near the panel's top-left corner; a 1280 by 720 window gives (-513,
        // 282).
        Vector3 localP = new Vector3(127f - size.x * 0.5f, size.y * 0.5f - 78f);
        gridBG.transform.localPosition = localP;

        grid.Reposition();
    }

    void OnClickUnlockFormation()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GlyphsPageConfig[] conf = Grid.GetGlyphsPage();
        int n = PlayerData.Instance.formation.Count;
        if (n >= conf.Length)
        {
            Alert.Init(Localization.Get("formation-num-limit"));
            return;
        }

        string priceType = "c";
        int price = 0;
        // The price of the next slot comes from the config at index n. A "type|amount" value gives
        // both parts, while a bare value is an amount with type "c"; for example, "c|200" becomes
        // "(c)" and 200. An amount that fails to parse leaves the price at 0.
        GlyphsPageConfig page = conf[n];
        if (page.price.Contains("|"))
        {
            string[] priceItem = page.price.Split('|');
            priceType = priceItem[0];
            int.TryParse(priceItem[1], out price);
        }
        else 
        {
            int.TryParse(page.price, out price);
        }


        // The list is rebuilt from the purchase window's completion callback so that a new slot
        // appears at once.
        PurchaseWin.Init2(100012, Localization.Get("title-formation"), string.Format("({0})", priceType), price, null, delegate
        {
            RefreshPanel();
        });
    }

    void OnClickClose(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        Hide();
    }

    void OnFormationExported(Notification no)
    {
        Hide();
    }
}
